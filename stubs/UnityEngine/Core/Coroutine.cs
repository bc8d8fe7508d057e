// Stand-in for Unity's UnityEngine.Coroutine and its scheduler (runs coroutines in the stand-in frame loop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Coroutines.Wait m_Wait;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal Coroutine m_WaitCoroutine;
		internal AsyncOperation m_WaitOperation;

		internal Coroutine()
		{
		}
	}

	internal static class Coroutines
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			FixedUpdate,
			Coroutine,
			Operation
		}

		private static readonly List<Coroutine> s_Active = new List<Coroutine>();

		internal static void Clear()
		{
			s_Active.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Root = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Active.Add(co);
			Step(co);
			return co;
		}

		private static void Step(Coroutine co)
		{
			while (!co.m_Done)
			{
				if (co.m_Stack.Count == 0)
				{
					Finish(co);
					return;
				}
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.m_Done)
				{
					return;
				}
				if (!moved)
				{
					co.m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					co.m_Stack.Push((IEnumerator)y);
					continue;
				}
				SetWait(co, y);
				return;
			}
		}

		private static void SetWait(Coroutine co, object y)
		{
			co.m_ResumeFrame = Time.frameCount + 1;
			co.m_WaitCoroutine = null;
			co.m_WaitOperation = null;
			if (y is WaitForSeconds)
			{
				co.m_Wait = Wait.Seconds;
				co.m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				co.m_Wait = Wait.EndOfFrame;
				co.m_ResumeFrame = PlayerLoop.InFrame ? Time.frameCount : Time.frameCount + 1;
			}
			else if (y is WaitForFixedUpdate)
			{
				co.m_Wait = Wait.FixedUpdate;
			}
			else if (y is Coroutine)
			{
				co.m_Wait = Wait.Coroutine;
				co.m_WaitCoroutine = (Coroutine)y;
			}
			else if (y is AsyncOperation)
			{
				co.m_Wait = Wait.Operation;
				co.m_WaitOperation = (AsyncOperation)y;
			}
			else
			{
				co.m_Wait = Wait.NextFrame;
			}
		}

		private static void Finish(Coroutine co)
		{
			co.m_Done = true;
			co.m_Stack.Clear();
			s_Active.Remove(co);
		}

		// Resumes the coroutines waiting for the given phase: NextFrame covers the after-Update point of the frame.
		internal static void Resume(Wait phase)
		{
			bool again = ResumePass(phase, false);
			while (again && phase == Wait.NextFrame)
			{
				again = ResumePass(phase, true);
			}
		}

		// One pass over the coroutines; a follow-up pass only resumes those whose awaited coroutine or operation finished meanwhile.
		private static bool ResumePass(Wait phase, bool followUp)
		{
			bool finishedAny = false;
			Coroutine[] snapshot = s_Active.ToArray();
			int frame = Time.frameCount;
			foreach (Coroutine co in snapshot)
			{
				if (followUp && co.m_Wait != Wait.Coroutine && co.m_Wait != Wait.Operation)
				{
					continue;
				}
				if (co.m_Done)
				{
					continue;
				}
				if (Object.IsNullOrDestroyed(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy)
				{
					Finish(co);
					continue;
				}
				bool ready = false;
				switch (co.m_Wait)
				{
					case Wait.NextFrame:
						ready = phase == Wait.NextFrame && frame >= co.m_ResumeFrame;
						break;
					case Wait.Seconds:
						ready = phase == Wait.NextFrame && frame >= co.m_ResumeFrame && Time.time >= co.m_ResumeTime;
						break;
					case Wait.EndOfFrame:
						ready = phase == Wait.EndOfFrame && frame >= co.m_ResumeFrame;
						break;
					case Wait.FixedUpdate:
						ready = phase == Wait.FixedUpdate && frame >= co.m_ResumeFrame;
						break;
					case Wait.Coroutine:
						ready = phase == Wait.NextFrame && (co.m_WaitCoroutine.m_Done);
						break;
					case Wait.Operation:
						ready = phase == Wait.NextFrame && co.m_WaitOperation.isDone;
						break;
				}
				if (ready)
				{
					Step(co);
					finishedAny |= co.m_Done;
				}
			}
			return finishedAny;
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in s_Active.ToArray())
			{
				if (co.m_Owner == (object)owner && co.m_Root == routine)
				{
					Finish(co);
				}
			}
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && routine.m_Owner == (object)owner)
			{
				Finish(routine);
			}
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_Active.ToArray())
			{
				if (co.m_Owner == (object)owner && co.m_MethodName == methodName)
				{
					Finish(co);
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Active.ToArray())
			{
				if (co.m_Owner == (object)owner)
				{
					Finish(co);
				}
			}
		}
	}

	internal static class Invoker
	{
		private sealed class Entry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Time;
			public float Repeat;
			public int Frame;
		}

		private static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Clear()
		{
			s_Entries.Clear();
		}

		internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
		{
			Entry e = new Entry();
			e.Owner = owner;
			e.Method = method;
			e.Time = UnityEngine.Time.time + delay;
			e.Repeat = repeat;
			e.Frame = UnityEngine.Time.frameCount;
			s_Entries.Add(e);
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			s_Entries.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Entries.Exists(e => e.Owner == (object)owner && (method == null || e.Method == method));
		}

		internal static void Run()
		{
			foreach (Entry e in s_Entries.ToArray())
			{
				if (!s_Entries.Contains(e))
				{
					continue;
				}
				if (Object.IsNullOrDestroyed(e.Owner))
				{
					s_Entries.Remove(e);
					continue;
				}
				if (UnityEngine.Time.frameCount <= e.Frame || UnityEngine.Time.time < e.Time)
				{
					continue;
				}
				if (e.Repeat > 0f)
				{
					e.Time += e.Repeat;
				}
				else
				{
					s_Entries.Remove(e);
				}
				PlayerLoop.CallMethod(e.Owner, e.Method, null, false);
			}
		}
	}
}

// Stand-in for Unity's UnityEngine.Animator and its state types: keeps parameters per name hash and runs its controller (an
// UnityEditor.Animations.AnimatorController the host declares) under the frame loop, after Update: enters the default state, calls
// OnStateEnter/OnStateUpdate/OnStateExit on a state's StateMachineBehaviours (instances of the animator's own), sends its clip's events
// by name at their times, and follows a transition whose trigger, bool or int condition holds, or at the clip's end. One layer,
// transitions take no time; animates nothing. Without a controller it keeps the last played state.
using System;
using System.Collections.Generic;
using UnityEditor.Animations;

namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		CullUpdateTransforms = 1,
		CullCompletely = 2
	}

	public enum AnimatorUpdateMode
	{
		Normal = 0,
		AnimatePhysics = 1,
		UnscaledTime = 2
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_Name;
		internal float m_NormalizedTime;
		internal float m_Length;

		public int fullPathHash { get { return m_FullPath; } }
		public int shortNameHash { get { return m_Name; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_FullPath || hash == m_Name;
		}
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
		{
		}

		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
		{
		}
	}

	public class Animator : Behaviour
	{
		private static readonly List<Animator> s_Animators = new List<Animator>();

		private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
		private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		private readonly HashSet<int> m_Triggers = new HashSet<int>();
		private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
		private readonly Dictionary<AnimatorState, StateMachineBehaviour[]> m_Behaviours = new Dictionary<AnimatorState, StateMachineBehaviour[]>();
		private string m_StateName = "";
		private int m_StateHash = StringToHash("");
		private float m_StateStart;
		private float m_StateOffset;
		private RuntimeAnimatorController m_Controller;
		// The running controller's state: the current state, the time into its clip, its next event, and a Play waiting for the update.
		[NonSerialized] private AnimatorState m_Current;
		[NonSerialized] private float m_Time;
		[NonSerialized] private int m_NextEvent;
		[NonSerialized] private int m_Entries;
		[NonSerialized] private AnimatorState m_Pending;
		[NonSerialized] private float m_PendingTime;

		public Animator()
		{
			s_Animators.Add(this);
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				m_Controller = value;
				m_Current = null;
				m_Pending = null;
			}
		}

		public float speed { get; set; } = 1f;
		public AnimatorCullingMode cullingMode { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public bool applyRootMotion { get; set; }

		private AnimatorController Controller
		{
			get
			{
				AnimatorController controller = m_Controller as AnimatorController;
				return controller != null && controller.states.Count > 0 ? controller : null;
			}
		}

		// Stand-in only (not Unity's): the state GetCurrentAnimatorStateInfo answers. Play sets it; a host or test may set it
		// directly, e.g. "Inactive" for the popup parents that the popup manager checks. With a controller, its current state.
		public string StandInState
		{
			get { return Controller != null ? (m_Current ?? Controller.defaultState).name : m_StateName; }
			set { SetState(value ?? "", StringToHash(value ?? ""), 0f); }
		}

		// Stand-in only: whether a trigger is set and not yet reset.
		public bool StandInIsTriggerSet(string name)
		{
			return m_Triggers.Contains(StringToHash(name));
		}

		// Unity hashes names with CRC-32; so does the stand-in, so a hash is the same on every run.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { m_Triggers.Add(id); }
		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_Triggers.Remove(id); }

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { m_Bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetInteger(int id, int value) { m_Ints[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { m_Floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

		public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }

		// With a controller, the state is entered at the animator's next update (from its start, or the normalized time given).
		public void Play(string stateName, int layer, float normalizedTime)
		{
			if (Controller == null)
			{
				SetState(stateName ?? "", StringToHash(stateName ?? ""), normalizedTime);
				return;
			}
			AnimatorState state = Controller.FindState(StringToHash(stateName));
			if (state == null)
			{
				Debug.LogWarning("Animator.GotoState: State could not be found");
				return;
			}
			m_Pending = state;
			m_PendingTime = float.IsInfinity(normalizedTime) ? 0f : normalizedTime;
		}

		// The current state; without a controller, a state of length 1s whose normalized time runs with game time and speed since it was played.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (Controller != null)
			{
				return StateInfo(m_Current ?? Controller.defaultState);
			}
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_Name = m_StateHash;
			info.m_FullPath = StringToHash("Base Layer." + m_StateName);
			info.m_Length = 1f;
			info.m_NormalizedTime = (Time.time - m_StateStart) * speed + m_StateOffset;
			return info;
		}

		// Back to the default state at the next update.
		public void Rebind()
		{
			m_Current = null;
		}

		// Runs the animator by deltaTime now (0 applies a Play at once).
		public void Update(float deltaTime)
		{
			if (Controller == null)
			{
				m_StateOffset += deltaTime * speed;
				return;
			}
			Step(deltaTime);
		}

		private void SetState(string name, int hash, float normalizedTime)
		{
			m_StateName = name;
			m_StateHash = hash;
			m_StateStart = Time.time;
			m_StateOffset = normalizedTime;
			if (Controller != null)
			{
				Play(name, 0, normalizedTime);
			}
		}

		// The frame loop's animation step (after Update, before LateUpdate): each active and enabled animator in the scene with a
		// controller; one made inactive starts again from its default state.
		internal static void UpdateAll()
		{
			s_Animators.RemoveAll(a => a.m_Destroyed);
			foreach (Animator animator in s_Animators.ToArray())
			{
				if (animator.m_Destroyed || !animator.m_GameObject.m_InScene || animator.Controller == null)
				{
					continue;
				}
				if (!animator.isActiveAndEnabled)
				{
					animator.m_Current = null;
					continue;
				}
				animator.Step(animator.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
			}
		}

		internal static void ResetAll()
		{
			s_Animators.Clear();
		}

		private void Step(float deltaTime)
		{
			if (m_Pending != null || m_Current == null)
			{
				AnimatorState next = m_Pending ?? Controller.defaultState;
				m_Pending = null;
				Enter(next, m_PendingTime);
				m_PendingTime = 0f;
				return;
			}
			AnimatorState state = m_Current;
			int entry = m_Entries;
			float length = state.motion.length;
			m_Time += deltaTime * speed * state.speed;
			bool atEnd = m_Time >= length;
			if (!SendEvents(state.motion.events, Mathf.Min(m_Time, length), atEnd, entry))
			{
				return;
			}
			foreach (StateMachineBehaviour behaviour in Behaviours(state))
			{
				behaviour.OnStateUpdate(this, StateInfo(state), 0);
				if (m_Entries != entry || m_Destroyed)
				{
					return;
				}
			}
			AnimatorStateTransition transition = FindTransition(Controller.anyStateTransitions, state, atEnd) ?? FindTransition(state.transitions, state, atEnd);
			if (transition != null)
			{
				foreach (AnimatorCondition condition in transition.conditions)
				{
					if (condition.mode == AnimatorConditionMode.If)
					{
						m_Triggers.Remove(StringToHash(condition.parameter));
					}
				}
				Enter(transition.destinationState, 0f);
			}
			else if (atEnd && state.motion.wrapMode == WrapMode.Loop && length > 0f)
			{
				m_Time %= length;
				m_NextEvent = 0;
			}
		}

		// Sends the clip's events due by `time` (and one at it, at the clip's end); false when one of them left the state.
		private bool SendEvents(AnimationEvent[] events, float time, bool atEnd, int entry)
		{
			while (m_NextEvent < events.Length && (events[m_NextEvent].time < time || (atEnd && events[m_NextEvent].time <= time)))
			{
				AnimationEvent evt = events[m_NextEvent++];
				if (!PlayerLoop.SendAnimationEvent(m_GameObject, evt))
				{
					Debug.LogError("'" + name + "' AnimationEvent '" + evt.functionName + "' on animation '" + m_Current.name + "' has no receiver! Are you missing a component?");
				}
				if (m_Entries != entry || m_Destroyed)
				{
					return false;
				}
			}
			return true;
		}

		private AnimatorStateTransition FindTransition(List<AnimatorStateTransition> transitions, AnimatorState current, bool atEnd)
		{
			foreach (AnimatorStateTransition transition in transitions)
			{
				if ((transition.hasExitTime && !atEnd) || (transition.destinationState == current && !transition.canTransitionToSelf))
				{
					continue;
				}
				if (transition.conditions.TrueForAll(Holds))
				{
					return transition;
				}
			}
			return null;
		}

		private bool Holds(AnimatorCondition condition)
		{
			int id = StringToHash(condition.parameter);
			float value = m_Ints.ContainsKey(id) ? GetInteger(id) : GetFloat(id);
			switch (condition.mode)
			{
				case AnimatorConditionMode.If:
					return m_Triggers.Contains(id) || GetBool(id);
				case AnimatorConditionMode.IfNot:
					return !m_Triggers.Contains(id) && !GetBool(id);
				case AnimatorConditionMode.Greater:
					return value > condition.threshold;
				case AnimatorConditionMode.Less:
					return value < condition.threshold;
				case AnimatorConditionMode.Equals:
					return GetInteger(id) == (int)condition.threshold;
				default:
					return GetInteger(id) != (int)condition.threshold;
			}
		}

		// Leaves the current state (OnStateExit) and enters the next (OnStateEnter), at a normalized time of its clip.
		private void Enter(AnimatorState state, float normalizedTime)
		{
			int entry = ++m_Entries;
			if (m_Current != null)
			{
				foreach (StateMachineBehaviour behaviour in Behaviours(m_Current))
				{
					behaviour.OnStateExit(this, StateInfo(m_Current), 0);
					if (m_Entries != entry || m_Destroyed)
					{
						return;
					}
				}
			}
			m_Current = state;
			m_Time = normalizedTime * state.motion.length;
			m_NextEvent = 0;
			AnimationEvent[] events = state.motion.events;
			while (m_NextEvent < events.Length && events[m_NextEvent].time < m_Time)
			{
				m_NextEvent++;
			}
			foreach (StateMachineBehaviour behaviour in Behaviours(state))
			{
				behaviour.OnStateEnter(this, StateInfo(state), 0);
				if (m_Entries != entry || m_Destroyed)
				{
					return;
				}
			}
		}

		// The animator's own instances of the state's behaviours, as Unity makes for each animator.
		private StateMachineBehaviour[] Behaviours(AnimatorState state)
		{
			StateMachineBehaviour[] behaviours;
			if (!m_Behaviours.TryGetValue(state, out behaviours))
			{
				behaviours = state.behaviours.ConvertAll(b => Instantiate(b)).ToArray();
				m_Behaviours[state] = behaviours;
			}
			return behaviours;
		}

		private AnimatorStateInfo StateInfo(AnimatorState state)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_Name = StringToHash(state.name);
			info.m_FullPath = StringToHash("Base Layer." + state.name);
			info.m_Length = state.motion.length;
			info.m_NormalizedTime = state.motion.length > 0f ? (state == m_Current ? m_Time : 0f) / state.motion.length : 1f;
			return info;
		}
	}
}

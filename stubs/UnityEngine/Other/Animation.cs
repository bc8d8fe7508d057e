// Stand-in for Unity's legacy UnityEngine.Animation, AnimationState, AnimationClip and AnimationEvent (keeps clips and play state; a clip
// plays for its length in game time, a looping one until stopped; animates nothing; a clip's events are sent by the Animator).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		private List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public float length { get; set; }
		public WrapMode wrapMode { get; set; }

		public AnimationEvent[] events
		{
			get { return m_Events.ToArray(); }
		}

		public void AddEvent(AnimationEvent evt)
		{
			m_Events.Add(evt);
			m_Events.Sort((a, b) => a.time.CompareTo(b.time));
		}
	}

	// A function called by name on the animator's GameObject (as SendMessage does) when its clip reaches its time.
	public class AnimationEvent
	{
		public string functionName = "";
		public float time;
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
	}

	[Serializable]
	public class AnimationState
	{
		internal float m_StartTime;
		internal float m_TimeAtStart;
		internal bool m_Playing;

		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public float speed { get; set; } = 1f;
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		public float time
		{
			get { return m_Playing ? m_TimeAtStart + (Time.time - m_StartTime) * speed : m_TimeAtStart; }
			set { m_TimeAtStart = value; m_StartTime = Time.time; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal bool IsRunning
		{
			get
			{
				if (!m_Playing)
				{
					return false;
				}
				WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : (clip != null ? clip.wrapMode : WrapMode.Default);
				if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
				{
					return true;
				}
				float t = time;
				return speed >= 0f ? t < length : t > 0f;
			}
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		private List<AnimationState> m_States = new List<AnimationState>();
		private AnimationClip m_Clip;

		public AnimationClip clip
		{
			get { return m_Clip; }
			set
			{
				m_Clip = value;
				if (value != null && this[value.name] == null)
				{
					AddClip(value, value.name);
				}
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in m_States)
				{
					if (state.IsRunning)
					{
						return true;
					}
				}
				return false;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState state in m_States)
				{
					if (state.name == name)
					{
						return state;
					}
				}
				return null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
			{
				return;
			}
			m_States.RemoveAll(s => s.name == newName);
			AnimationState state = new AnimationState();
			state.clip = clip;
			state.name = newName;
			m_States.Add(state);
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.IsRunning;
		}

		public bool Play()
		{
			return m_Clip != null && Play(m_Clip.name);
		}

		// Stops the other states; a state that is running goes on, one that finished starts again.
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				return false;
			}
			foreach (AnimationState other in m_States)
			{
				if (other != state)
				{
					StopState(other);
				}
			}
			if (state.IsRunning)
			{
				return true;
			}
			float start = state.m_Playing ? (state.speed < 0f ? state.length : 0f) : state.m_TimeAtStart;
			state.m_Playing = true;
			state.enabled = true;
			state.m_TimeAtStart = start;
			state.m_StartTime = Time.time;
			return true;
		}

		public void Blend(string animation)
		{
			AnimationState state = this[animation];
			if (state != null && !state.IsRunning)
			{
				state.m_Playing = true;
				state.enabled = true;
				state.m_TimeAtStart = 0f;
				state.m_StartTime = Time.time;
			}
		}

		public void Stop()
		{
			foreach (AnimationState state in m_States)
			{
				StopState(state);
			}
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				StopState(state);
			}
		}

		public void Rewind(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.time = 0f;
			}
		}

		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(m_States).GetEnumerator();
		}

		private static void StopState(AnimationState state)
		{
			state.m_Playing = false;
			state.enabled = false;
			state.m_TimeAtStart = 0f;
		}
	}
}

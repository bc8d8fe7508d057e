// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode (no device: the host or a test feeds it through the StandIn* calls below).
//
// Feeding input (stand-in only, not Unity's); what is fed shows in the frame that runs next:
//   Input.StandInTouch(fingerId, phase, screenPosition)  a touch (Began, Moved, Stationary, Ended, Canceled); after that frame a Began
//                                                        or Moved touch reads Stationary and an Ended or Canceled touch is gone.
//   Input.StandInMouse(screenPosition, button, down)     moves the mouse and presses (down) or releases a button (0 left, 1 right, 2 middle).
//   Input.StandInKey(key, down)                          presses or releases a key; GetKeyDown / GetKeyUp answer true for that frame.
//   Input.StandInReset()                                 forgets all input.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public sealed class Input
	{
		private static readonly object s_Lock = new object();
		private static readonly List<Touch> s_Touches = new List<Touch>();
		private static readonly List<int> s_TouchFrames = new List<int>();
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly Dictionary<KeyCode, int> s_DownFrame = new Dictionary<KeyCode, int>();
		private static readonly Dictionary<KeyCode, int> s_UpFrame = new Dictionary<KeyCode, int>();
		private static Vector3 s_MousePosition;

		public static Vector3 mousePosition
		{
			get { lock (s_Lock) { return s_MousePosition; } }
		}

		public static int touchCount
		{
			get { lock (s_Lock) { Sync(); return s_Touches.Count; } }
		}

		public static Touch[] touches
		{
			get { lock (s_Lock) { Sync(); return s_Touches.ToArray(); } }
		}

		public static Touch GetTouch(int index)
		{
			lock (s_Lock)
			{
				Sync();
				return s_Touches[index];
			}
		}

		public static bool GetKey(KeyCode key) { lock (s_Lock) { return s_Held.Contains(key); } }
		public static bool GetKeyDown(KeyCode key) { lock (s_Lock) { return IsCurrent(s_DownFrame, key); } }
		public static bool GetKeyUp(KeyCode key) { lock (s_Lock) { return IsCurrent(s_UpFrame, key); } }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static void StandInTouch(int fingerId, TouchPhase phase, Vector2 position)
		{
			lock (s_Lock)
			{
				Sync();
				Touch touch = new Touch();
				touch.fingerId = fingerId;
				touch.phase = phase;
				touch.position = position;
				touch.tapCount = 1;
				int index = s_Touches.FindIndex(t => t.fingerId == fingerId);
				if (index >= 0)
				{
					Vector2 old = s_Touches[index].position;
					touch.deltaPosition = new Vector2(position.x - old.x, position.y - old.y);
					s_Touches[index] = touch;
					s_TouchFrames[index] = Time.frameCount;
				}
				else
				{
					s_Touches.Add(touch);
					s_TouchFrames.Add(Time.frameCount);
				}
				if (fingerId == 0)
				{
					s_MousePosition = new Vector3(position.x, position.y, 0f);
					if (phase == TouchPhase.Began)
					{
						Press(KeyCode.Mouse0, true);
					}
					else if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
					{
						Press(KeyCode.Mouse0, false);
					}
				}
			}
		}

		public static void StandInMouse(Vector2 position, int button, bool down)
		{
			lock (s_Lock)
			{
				s_MousePosition = new Vector3(position.x, position.y, 0f);
				if (button >= 0 && button <= 2)
				{
					Press(KeyCode.Mouse0 + button, down);
				}
			}
		}

		public static void StandInKey(KeyCode key, bool down)
		{
			lock (s_Lock)
			{
				Press(key, down);
			}
		}

		public static void StandInReset()
		{
			lock (s_Lock)
			{
				s_Touches.Clear();
				s_TouchFrames.Clear();
				s_Held.Clear();
				s_DownFrame.Clear();
				s_UpFrame.Clear();
				s_MousePosition = Vector3.zero;
			}
		}

		// Input fed during frame N (or between N and N+1) is read as fresh up to the end of frame N+1.
		private static bool IsFresh(int fedAt)
		{
			return Time.frameCount <= fedAt + 1;
		}

		private static bool IsCurrent(Dictionary<KeyCode, int> frames, KeyCode key)
		{
			int fedAt;
			return frames.TryGetValue(key, out fedAt) && IsFresh(fedAt);
		}

		private static void Sync()
		{
			for (int i = s_Touches.Count - 1; i >= 0; i--)
			{
				if (IsFresh(s_TouchFrames[i]))
				{
					continue;
				}
				Touch t = s_Touches[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					s_Touches.RemoveAt(i);
					s_TouchFrames.RemoveAt(i);
				}
				else if (t.phase != TouchPhase.Stationary)
				{
					t.phase = TouchPhase.Stationary;
					t.deltaPosition = Vector2.zero;
					s_Touches[i] = t;
				}
			}
		}

		private static void Press(KeyCode key, bool down)
		{
			if (down)
			{
				if (s_Held.Add(key))
				{
					s_DownFrame[key] = Time.frameCount;
				}
			}
			else if (s_Held.Remove(key))
			{
				s_UpFrame[key] = Time.frameCount;
			}
		}
	}
}

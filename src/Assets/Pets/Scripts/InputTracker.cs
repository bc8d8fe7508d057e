using leash.core.logging;
using UnityEngine;

/// <summary>
/// The game's input component: each frame it reads the pointer (the tracked touch, or the left mouse button when
/// no finger is down) and raises InputStartEvent where a press begins, InputMoveEvent at the press's position and
/// then each time it has moved past the movement threshold, and InputStopEvent where it ends, followed by an
/// InputGestureEvent: a tap when the press stayed within the swipe distance, else the swipe of its main direction.
/// Distances are ratios of the screen (ScreenToRatio). A second finger ends the press, unless m_IgnoreMultitouch is
/// set, in which case the other fingers are ignored. InputTracker.Get is the one in the scene (made when none is).
/// </summary>
public class InputTracker : MonoBehaviour
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Input, "InputTracker");

	/// <summary>
	/// A pointer position in screen pixels and the game time it was there.
	/// </summary>
	public class PosTime
	{
		public Vector2 m_vPos;
		public float m_fTime;

		public PosTime(Vector2 vPos, float fTime)
		{
			m_vPos = vPos;
			m_fTime = fTime;
		}
	}

	private const float kDefaultMovementThreshold = 0.005f;
	private const float kSwipeMinDistance = 0.03f;
	private const int kNoFinger = -1;

	private static InputTracker s_Instance;

	public bool m_IgnoreMultitouch = false;

	private float m_fMovementThreshold = kDefaultMovementThreshold;

	private bool m_bPressed;
	private bool m_bWaitForRelease;
	private int m_nFingerId = kNoFinger;
	private Vector2 m_vStart;
	private Vector2 m_vLastReported;
	private Vector2 m_vLast;

	public static InputTracker Get
	{
		get
		{
			if (s_Instance == null)
			{
				GameObject go = new GameObject("InputTracker");
				DontDestroyOnLoad(go);
				go.AddComponent<InputTracker>();
			}
			return s_Instance;
		}
	}

	/// <summary>
	/// The smallest move (a ratio of the screen) that raises an InputMoveEvent.
	/// </summary>
	public void SetMovementThreshold(float fThreshold)
	{
		m_fMovementThreshold = Mathf.Max(0f, fThreshold);
	}

	public void ResetMovementThreshold()
	{
		m_fMovementThreshold = kDefaultMovementThreshold;
	}

	/// <summary>
	/// A screen position as a ratio of the screen: (0, 0) bottom left, (1, 1) top right.
	/// </summary>
	public Vector2 ScreenToRatio(Vector2 vScreen)
	{
		return new Vector2(vScreen.x / Mathf.Max(1, Screen.width), vScreen.y / Mathf.Max(1, Screen.height));
	}

	void Awake()
	{
		if (s_Instance != null && s_Instance != this)
		{
			s_Log.Warning("Awake", "A second InputTracker on {0} is not used", name);
			enabled = false;
			return;
		}
		s_Instance = this;
	}

	void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	void Update()
	{
		Vector2 vPos;
		bool bSeveralFingers;
		bool bDown = ReadPointer(out vPos, out bSeveralFingers);

		if (bSeveralFingers)
		{
			// Not a press of this tracker: end the one under way and wait until every finger is lifted.
			if (m_bPressed)
			{
				End(m_vLast, false);
			}
			m_bWaitForRelease = true;
			return;
		}

		if (!m_bPressed)
		{
			if (!bDown)
			{
				m_bWaitForRelease = false;
			}
			else if (!m_bWaitForRelease)
			{
				Begin(vPos);
			}
			return;
		}

		if (!bDown)
		{
			End(vPos, true);
			return;
		}

		m_vLast = vPos;
		if (Vector2.Distance(ScreenToRatio(vPos), ScreenToRatio(m_vLastReported)) > m_fMovementThreshold)
		{
			m_vLastReported = vPos;
			ZEventSystem.Raise(new InputMoveEvent(new PosTime(vPos, Time.time)));
		}
	}

	// Whether the pointer is down, and where (the last known position when it was just released);
	// bSeveralFingers when more than one finger is down and they are not ignored.
	private bool ReadPointer(out Vector2 vPos, out bool bSeveralFingers)
	{
		vPos = m_vLast;
		bSeveralFingers = false;
		int nTouches = Input.touchCount;
		if (nTouches == 0 && m_nFingerId == kNoFinger)
		{
			vPos = Input.mousePosition;
			return Input.GetMouseButton(0);
		}

		int nDown = 0;
		bool bTrackedSeen = false;
		bool bTrackedDown = false;
		Touch firstDown = new Touch();
		for (int i = 0; i < nTouches; i++)
		{
			Touch touch = Input.GetTouch(i);
			bool bDown = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
			if (bDown && nDown++ == 0)
			{
				firstDown = touch;
			}
			if (m_nFingerId != kNoFinger && touch.fingerId == m_nFingerId)
			{
				bTrackedSeen = true;
				bTrackedDown = bDown;
				vPos = touch.position;
			}
		}

		if (nDown > 1 && !m_IgnoreMultitouch)
		{
			bSeveralFingers = true;
			m_nFingerId = kNoFinger;
			return false;
		}

		if (m_nFingerId != kNoFinger)
		{
			if (!bTrackedSeen || !bTrackedDown)
			{
				m_nFingerId = kNoFinger;
				return false;
			}
			return true;
		}

		if (nDown == 0)
		{
			return false;
		}
		m_nFingerId = firstDown.fingerId;
		vPos = firstDown.position;
		return true;
	}

	private void Begin(Vector2 vPos)
	{
		m_bPressed = true;
		m_vStart = vPos;
		m_vLast = vPos;
		m_vLastReported = vPos;
		ZEventSystem.Raise(new InputStartEvent(vPos));
		ZEventSystem.Raise(new InputMoveEvent(new PosTime(vPos, Time.time)));
	}

	private void End(Vector2 vPos, bool bGesture)
	{
		m_bPressed = false;
		m_nFingerId = kNoFinger;
		ZEventSystem.Raise(new InputStopEvent(new PosTime(vPos, Time.time)));
		if (bGesture)
		{
			ZEventSystem.Raise(new InputGestureEvent(GestureOf(m_vStart, vPos), m_vStart));
		}
	}

	private InputGestureEvent.eGesture GestureOf(Vector2 vStart, Vector2 vEnd)
	{
		Vector2 vDelta = ScreenToRatio(vEnd) - ScreenToRatio(vStart);
		if (vDelta.magnitude < kSwipeMinDistance)
		{
			return InputGestureEvent.eGesture.Tap;
		}
		if (Mathf.Abs(vDelta.y) >= Mathf.Abs(vDelta.x))
		{
			return (vDelta.y > 0f) ? InputGestureEvent.eGesture.SwipeUp : InputGestureEvent.eGesture.SwipeDown;
		}
		return (vDelta.x > 0f) ? InputGestureEvent.eGesture.SwipeRight : InputGestureEvent.eGesture.SwipeLeft;
	}
}

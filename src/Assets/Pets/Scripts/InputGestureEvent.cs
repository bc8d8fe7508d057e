using UnityEngine;

/// <summary>
/// Raised by the InputTracker when a touch ends as a gesture: a tap or a swipe.
/// The swipes are in the order up, down, left, right (Puzzle maps them to board directions by value).
/// </summary>
public class InputGestureEvent : ZGameEvent
{
	public enum eGesture
	{
		None,
		Tap,
		SwipeUp,
		SwipeDown,
		SwipeLeft,
		SwipeRight
	}

	public eGesture gesture;
	public Vector2 start;

	public InputGestureEvent(eGesture eType, Vector2 vStart)
	{
		gesture = eType;
		start = vStart;
	}
}

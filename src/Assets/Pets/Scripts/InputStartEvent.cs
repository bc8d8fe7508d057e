using UnityEngine;

/// <summary>
/// Raised by the InputTracker when a touch (or mouse press) starts, at its screen position.
/// </summary>
public class InputStartEvent : ZGameEvent
{
	public Vector2 start;

	public InputStartEvent(Vector2 vStart)
	{
		start = vStart;
	}
}

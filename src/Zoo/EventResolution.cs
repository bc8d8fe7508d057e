/// <summary>
/// How the board resolves an event it cannot play on from (raised in an EventResolutionEvent).
/// </summary>
public class EventResolution
{
	public enum EventType
	{
		Shuffling
	}

	public EventResolution(EventType eType)
	{
		type = eType;
	}

	public EventType type { get; private set; }
}

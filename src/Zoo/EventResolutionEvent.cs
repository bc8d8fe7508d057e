/// <summary>
/// Raised when the board resolves an event (a shuffle, ...).
/// </summary>
public class EventResolutionEvent : ZGameEvent
{
	public EventResolution m_EventResolution;

	public EventResolutionEvent(EventResolution pEventResolution)
	{
		m_EventResolution = pEventResolution;
	}
}

/// <summary>
/// Raised by the InputTracker when a touch (or mouse press) ends.
/// </summary>
public class InputStopEvent : ZGameEvent
{
	public InputTracker.PosTime posTime;

	public InputStopEvent(InputTracker.PosTime pPosTime)
	{
		posTime = pPosTime;
	}
}

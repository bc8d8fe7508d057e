/// <summary>
/// Raised by the InputTracker when a touch (or pressed mouse) moves.
/// </summary>
public class InputMoveEvent : ZGameEvent
{
	public InputTracker.PosTime posTime;

	public InputMoveEvent(InputTracker.PosTime pPosTime)
	{
		posTime = pPosTime;
	}
}

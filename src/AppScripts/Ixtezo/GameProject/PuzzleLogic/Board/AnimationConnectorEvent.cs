/// <summary>
/// Raised by an AnimationConnector at the steps of its animation.
/// </summary>
public class AnimationConnectorEvent : ZGameEvent
{
	public AnimationConnector ac;
	public string acEvent;

	public AnimationConnectorEvent(AnimationConnector pConnector, string sEvent)
	{
		ac = pConnector;
		acEvent = sEvent;
	}
}

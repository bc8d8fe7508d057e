/// <summary>
/// Raised when the environment dimmer is turned on or off.
/// </summary>
public class EnvDimmerEvent : ZGameEvent
{
	public bool enabled;

	public EnvDimmerEvent(bool bEnabled)
	{
		enabled = bEnabled;
	}
}

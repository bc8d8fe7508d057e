/// <summary>
/// Game event with no data that marks an Android platform logout.
/// </summary>
public class AndroidPlatformLogoutEvent : ZGameEvent
{
}

/// <summary>
/// Raised when the music setting is toggled (the value is in ZUserKeys "EnableMusic").
/// </summary>
public class ToggleMusicEvent : ZGameEvent
{
}

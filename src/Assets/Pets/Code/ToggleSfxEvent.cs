/// <summary>
/// Raised when the sound effects setting is toggled (the value is in ZUserKeys "EnableSfx").
/// </summary>
public class ToggleSfxEvent : ZGameEvent
{
}

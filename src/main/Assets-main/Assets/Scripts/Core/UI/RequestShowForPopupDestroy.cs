/// <summary>
/// Asks the UI to show again what was hidden for a popup that is now destroyed.
/// </summary>
public class RequestShowForPopupDestroy : ZGameEvent
{
}

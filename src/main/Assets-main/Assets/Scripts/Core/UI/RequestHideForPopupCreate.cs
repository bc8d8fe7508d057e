/// <summary>
/// Asks the UI to hide what should not show while a popup is created.
/// </summary>
public class RequestHideForPopupCreate : ZGameEvent
{
}

/// <summary>
/// Raised when the saga map is entered.
/// </summary>
public class EnterMapEvent : ZGameEvent
{
}

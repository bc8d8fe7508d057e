/// <summary>
/// Game event with no data that NetworkUtility raises on the main thread when a response reports
/// NotAuthenticated.
/// </summary>
public class UserNotAuthenticatedEvent : ZGameEvent
{
    public UserNotAuthenticatedEvent() : base()
    {
    }
}

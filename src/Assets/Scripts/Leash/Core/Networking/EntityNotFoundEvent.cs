/// <summary>
/// Game event with no data that NetworkUtility raises on the main thread when a response reports
/// EntityNotFound.
/// </summary>
public class EntityNotFoundEvent : ZGameEvent
{
    public EntityNotFoundEvent() : base()
    {
    }

}

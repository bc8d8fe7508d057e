/// <summary>
/// Game event with no data; SaveInternal raises it when a save coroutine ends.
/// </summary>
public class SaveCompletedEvent : ZGameEvent {
}

/// <summary>
/// Raised when a block of matched pieces is destroyed.
/// </summary>
public class DestroyBlockEvent : ZGameEvent
{
}

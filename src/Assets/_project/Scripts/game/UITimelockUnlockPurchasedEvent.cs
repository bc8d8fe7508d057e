/// <summary>
/// Raised when the player buys the unlock of a time locked level.
/// </summary>
public class UITimelockUnlockPurchasedEvent : ZGameEvent
{
}

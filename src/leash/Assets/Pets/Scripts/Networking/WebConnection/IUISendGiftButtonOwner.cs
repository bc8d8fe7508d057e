/// <summary>
/// Receives a callback with the send-gift button that was pressed.
/// </summary>
public interface IUISendGiftButtonOwner
{
    void OnSendGiftButtonPressed(UISendGiftButton button);
}

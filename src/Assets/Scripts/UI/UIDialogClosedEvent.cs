using UnityEngine;

//
// Broadcast this to notify Puzzle that a dialog is closed
//
public class UIDialogClosedEvent : ZGameEvent
{
    /// <summary>
    /// Carries no data; raising the event type alone signals the close.
    /// </summary>
    public UIDialogClosedEvent() { }
}

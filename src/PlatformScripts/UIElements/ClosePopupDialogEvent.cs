using com.ea.leash.events;

/// <summary>
/// Opened a popup, requesting the current popup be closed.
/// </summary>
public class ClosePopupEvent : ZGameEvent
{
    public UnityEngine.GameObject m_Popup;

    /// <summary>
    /// m_Popup is the newly opened popup whose opening asks the current one to close.
    /// </summary>
    public ClosePopupEvent(UnityEngine.GameObject popup)
    {
        m_Popup = popup;
    }
}

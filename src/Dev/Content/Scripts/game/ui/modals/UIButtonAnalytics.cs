using leash.game.analytics;
using UnityEngine;

/// <summary>
/// Sends a click with the event and info set in the inspector.
/// </summary>
public class UIButtonAnalytics : MonoBehaviour
{
    public string m_Event;
    public string m_Info;

    /// <summary>
    /// call this when clicked for Analytics.
    /// </summary>
    void OnClick()
    {
        Analytics.Click(m_Event, m_Info);
    }
}

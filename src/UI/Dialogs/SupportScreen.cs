/*
 * Shows both notification objects only when notifications are enabled. This is checked once at
 * Start, so later changes are not reflected while this object exists.
 */
using UnityEngine;

public class SupportScreen : MonoBehaviour 
{
    public GameObject m_NotificationsA;
    public GameObject m_NotificationsB;
    void Start()
    {
        if (UINotificationReminder.HasEnabledNotifications())
        {
            m_NotificationsA.SetActive(true);
            m_NotificationsB.SetActive(true);
        }
        else
        {
            m_NotificationsA.SetActive(false);
            m_NotificationsB.SetActive(false);
        }
    }

    void Update()
    {
    }
}

/*
 * Checkbox for one local-notification type that mirrors a boolean user key, defaulting to on.
 * OnEnable reads the key into m_Selected, the toggle flips and saves it, and UpdateCheckmark shows
 * the current state.
 */
using UnityEngine;
using leash.core.time;

public class UINotificationSetting : MonoBehaviour
{
    public enum NotificationType
    {
        LivesRefilled,
        NextQuest,
        NextDailyReward
    }

    [SerializeField]
    public NotificationType m_NotificationType = NotificationType.LivesRefilled;
	[SerializeField]
	public GameObject m_Checkmark = null;
	
	private bool m_Selected = false;

    void OnEnable()
    {
        var notification = GetNotificationString();
        if (!string.IsNullOrEmpty(notification))
        {
            // A type with no key keeps the previous m_Selected value.
            m_Selected = ZUserKeys.GetBool(notification, true);
        }
        UpdateCheckmark();
    }
	
	private void UpdateCheckmark()
	{
		if (m_Checkmark != null)
		{
			m_Checkmark.SetActive(m_Selected);
		}		
	}
	
	// Checkbox pressed.
	public void OnCheckBoxToggled()
    {
		// The flip happens even when no key maps, so the checkmark still changes but nothing is
		// saved.
		m_Selected = !m_Selected;
        var notification = GetNotificationString();
        if (!string.IsNullOrEmpty(notification))
        {
            // Reset "Last Rejection" date
            if (!m_Selected)
            {
                // Only turning a type off records the current time, formatted with its offset, as
                // the last rejection.
                ZUserKeys.SetDate("LastSeenMainLocalNotificationPromptDate", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK");
            }

            ZUserKeys.SetBool(notification, m_Selected);

			// User has interacted - push to Parse, if they're logged in
			if(zCurrentUser.instance.isLoggedIn())
			{
				// Syncs to the server only for logged-in users; the local save below happens
				// either way.
				CParseWrapper.SaveToGae("Notifications Toggled");
			}
            ZUserKeys.Save();
        }
		
		UpdateCheckmark();
	}

    private string GetNotificationString()
    {
        switch (m_NotificationType)
        {
            case NotificationType.LivesRefilled:
                return "EnableLocalNotifications_LivesRefilled";
            case NotificationType.NextDailyReward:
                return "EnableLocalNotifications_NextDailyReward";
            case NotificationType.NextQuest:
                return "EnableLocalNotifications_NextQuest";
        }
        return null;
    }

}

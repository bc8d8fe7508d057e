using System.Collections.Generic;
using leash.core.localization;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.time;
using leash.game.analytics;
using leash.game.localization;
using UnityEngine;

/// <summary>
/// UINotificationReminder - GameObject used to roll up all the info about the current reminder,
/// and forward that context along to the prompt events as they occur.
/// 
/// Also, includes a list of notification reasons and a "display reason" lookup table to help mad-lib PushNotification Prompts.
/// </summary>
public class UINotificationReminder : MonoBehaviour
{
    public enum ReminderType
    {
        LivesRefilled,
        NextDailyReward,
        NextQuest,
        Main
    }

    public enum NotificationReason
    {
        NoNotification = 0,
        OutOfLives = 1,
        PassedNLevels = 2,
        AfterFBConnection = 3,
        AfterPowerupCollection = 4,
        ViralGate = 5
    };


    [SerializeField]
    public ReminderType m_ReminderType = ReminderType.LivesRefilled;

    /// <summary>
    /// UINotificationSetting writes these same keys, so the names must match. Main has no key of
    /// its own.
    /// </summary>
    private static string[] ms_pEnableNotificationKeys = new string[] { "EnableLocalNotifications_LivesRefilled", "EnableLocalNotifications_NextDailyReward", "EnableLocalNotifications_NextQuest" };

    //To reduce code duplication, if two notifications should ask for the same "reason" (with a slightly different context) the actual Reminder key can be the same,
    // and just the displayed string can be different.
    //Example: We don't want to prompt for the refill + daily missions more than once; so there's only really 2 contexts, "Out of Lives", and "Done a bunch of stuff, now what?"
    //Most notifications covered in this Reminder can use the "Done a bunch of stuff reason", and if they have a dedicated option, they can use the "out of lives" reason
    static Dictionary<NotificationReason, string> m_NotificationReasonTable = new Dictionary<NotificationReason, string>()
    {
        {NotificationReason.OutOfLives, "#PromptNotifyOnFullLives"},
        {NotificationReason.AfterFBConnection, "#PromptNotifyAfterFacebookConnect" },
        {NotificationReason.ViralGate, "#PromptNotifyViralGateTimeout"},
        {NotificationReason.AfterPowerupCollection, "#PromptNotifyOnGifts"}
    };
	
	static public bool HasEnabledNotifications()
	{
		// False until the key has been written.
		return ZUserKeys.GetBool("EnableNotifications", false);
	}

    static public bool CanShowAskNotificationsPrompt()
    {
        if (!Config.getValue("EnableNotificationPrompt", true))
            return false;

        var minUnlockedLevel = Config.getValue<int>("NotificationPromptFirstLevel", 10);                             
        var playerProgress = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerProgress>();
        var furthestLevel = playerProgress.GetFurthestUnlockedLevel();
        // With the default of 10, a furthest OverallLevelIndex of 9 still blocks the prompt.
        if (furthestLevel.OverallLevelIndex < minUnlockedLevel)
            return false;

        // MinValue when never set, so the frequency check below passes the first time.
        var lastDeclineDate = ZUserKeys.GetDate("LastEnableNotificationPromptDate", System.DateTime.MinValue);
        // With the default of 48 hours, a decline at noon blocks the prompt until noon two days
        // later.
        if (lastDeclineDate.AddHours(Config.getValue<int>("NotificationPromptFrequencyHours", 48)) > AppTime.Now)
            return false;

        // The count is only read here. With the default of 2, the third prompt per install is
        // refused.
        if (ZUserKeys.GetInt("EnableNotificationPromptCount", 0) >= Config.getValue<int>("MaxNotificationPromptPerInstall", 2))
            return false;

        return true;
    }

    static public bool HasEnabledAllLocalNotifications()
    {
        foreach (var s in ms_pEnableNotificationKeys)
        {
            // An unset key counts as enabled, the same default UINotificationSetting uses.
            if (!ZUserKeys.GetBool(s, true))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reasons missing from the table, such as NoNotification and PassedNLevels, fall back to the
    /// default prompt string.
    /// </summary>
    static public string GetReason(NotificationReason eReason)
    {
        if (m_NotificationReasonTable.ContainsKey(eReason))
            return PetsLocalization.CreateLocString("strings", m_NotificationReasonTable[eReason]).ProcessedString;

        return PetsLocalization.CreateLocString("strings", "#PromptNotifyDefault").ProcessedString;
    }

	void Start()
    {
		PostAnalytics(AMOfferAction.Presented);
	}
	
	private void PostAnalytics(AMOfferAction eAction)
    {
		// The offer name is "Reminder_" plus the enum name, e.g. "Reminder_LivesRefilled". OnClose
		// uses the same string as the credit source.
		Analytics.Offer("Reminder_" + m_ReminderType,eAction);
	}
	
	public void OnClose(bool bAccepted)
    {
		StaticLogEmitter.Info(LogGroups.UI, "UINotificationReminder", "OnClose", "accepted: {0}", bAccepted.ToString());
		PostAnalytics(bAccepted ? AMOfferAction.Accepted : AMOfferAction.Declined);
		// Declining writes no keys and skips the save. Only the analytics event is sent.
		if(bAccepted)
        {
            //Set all the reminder flags to true
            foreach (var s in ms_pEnableNotificationKeys)
            {
                ZUserKeys.SetBool(s, true);
            }
			
			// Only the Main reminder grants coins when accepted.
			if( m_ReminderType == ReminderType.Main )
			{
				zCrazyKitchenCredits.Credit credit = new zCrazyKitchenCredits.Credit(zFriendFlixUser.GiftTypes.Coins.ToString(), 
                                                                                     zFriendFlixUser.GetNumCoinsForEnablingLocalNotifications(),
                                                                                     PetsLocalization.Get("strings", "#Notifications_On_Credit_Desc"), 
                                                                                     "Reminder_"+m_ReminderType, string.Empty);
				
				zCrazyKitchenCredits.instance.AddCredit(credit, true);
			}
            // One save covers both the keys and any credit, and happens only on acceptance.
            ZUserKeys.Save();
        }
	}
};

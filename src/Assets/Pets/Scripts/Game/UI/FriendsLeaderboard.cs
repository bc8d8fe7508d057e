/*
 * Builds a friends leaderboard that ranks the local player and their Facebook friends by map
 * level, with Facebook, SMS and email invite buttons and send-life gift buttons. Start checks the
 * leaderboard config and sets which invite buttons are visible. It then builds the list and
 * subscribes to score updates and login changes, each of which rebuilds it. Entry views are
 * pooled: RemoveAllEntries hides and stacks them, and CreateEntry reuses them before building new
 * prefabs. A gift press sends one life through a Facebook app request, with one request in flight
 * at a time.
 */
using System.Collections.Generic;
using com.ea.corona.zGlobal.zEvents.zUserEvents;
using UnityEngine;
using UnityEngine.UI;
using leash.core.facebook;
using leash.core.subsystems;
using leash.game.facebook;
using leash.game.progress;
using leash.core.network;
using leash.game.scores;
using leash.game.util;
using leash.game.localization;
using leash.game.ui;
using leash.core.killswitches;
using leash.core.config.model;
using leash.core.location;

/// <summary>
/// Raised from Start only when the player is logged in to Facebook.
/// </summary>
public class LeaderboardOpenedEvent : ZGameEvent
{
}

public class FriendsLeaderboard : MonoBehaviour, IUISendGiftButtonOwner
{
    private const string kAnalyticsName = "Leaderboard";
    private const string kAnalyticsOptionEMail = "EMail";
    private const string kAnalyticsOptionSMS = "SMS";

    public GameObject FriendEntryPrefab;
    public GameObject FacebookIncentivizedPrfab;
    public GameObject DividerPrefab;

    public GameObject EntriesParent;

    public GameObject InvitesTab;
    public GameObject SMSButton;
    public GameObject EmailButton;

    public ScrollRect ScrollArea;

    /// <summary>
    /// A User of null marks the local player's own row.
    /// </summary>
    public struct UserLevelPair
    {
    	public readonly User User;
        public readonly int LevelIndex;

    	public UserLevelPair(User user, int level)
    	{
    		User = user;
            LevelIndex = level;
    	}
    }

    /// <summary>
    /// One divider object is built on first use, then shown or hidden on each rebuild.
    /// </summary>
    private GameObject m_DividerInstance;
    private List<FriendsLeaderboardEntry> m_EntryViews = new List<FriendsLeaderboardEntry>();
    private Stack<FriendsLeaderboardEntry> m_UnusedEntryViews = new Stack<FriendsLeaderboardEntry>();

    /// <summary>
    /// Set while a gift request is pending and cleared in its callback, so other presses are
    /// ignored until then.
    /// </summary>
    private UISendGiftButton m_ActiveGiftButton;

    public void OnInviteSMSClicked()
    {
        AnalyticsService.LogEvent_UI_Interaction(kAnalyticsName, kAnalyticsOptionSMS, string.Empty);
        NativeMessageUtil.ComposeSMS();
    }

    public void OnInviteEMailClicked()
    {
        AnalyticsService.LogEvent_UI_Interaction(kAnalyticsName, kAnalyticsOptionEMail, string.Empty);
        NativeMessageUtil.ComposeMail();
    }

    public void OnFacebookInviteClicked()
    {
        FacebookUtil.AppInviteFlow(kAnalyticsName);
    }

    public void OnSendGiftButtonPressed(UISendGiftButton button)
    {
    	if (m_ActiveGiftButton != null) {
    	  return;
    	}

        m_ActiveGiftButton = button;

        // The true and false SendGiftEvent calls bracket the request; the false one is raised in
        // the callback for every result status.
        ZEventSystem.Raise(new SendGiftEvent(true));

        var facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();

        facebookManager.SendAppRequest(button.ProfileUser.Id,
          new GiftReceivedAppRequestData( zFriendFlixUser.GiftTypes.life, quantity: 1 ),
          GiftReceivedAppRequestData.MakeSingleRecipientTitle( button.ProfileUser ),
          delegate(SendAppRequestResult result)
          {
            AnalyticsService.LogCustomEvent_FBRequest(kAnalyticsName, result, "Send Life");

            // A failed result shows the connection prompt. Results that are neither Fail nor
            // Success only release the pending button.
            if (result.Status == Status.Fail)
            {
                ZEventSystem.Raise(new ShowConnectionRequiredEvent());
            }

            if (result.Status == Status.Success)
            {
                AchievementTracker.Instance.UpdateAchievementProgress(AchievementInfo.AchievementType.SendLives, 1);

                // Only sets that you have sent life if you actually sent a request
                if (result.GetQuantitySent() > 0)
                {
                    var toUser = button.ProfileUser.Id;
                    var giftManager      = SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>();
                    giftManager.SetLivesSentToFriend(toUser);
                    button.EnableGiftingUI(false);
                }
            }

            m_ActiveGiftButton = null;
            ZEventSystem.Raise(new SendGiftEvent(false));
          });
    }

    // Use this for initialization
    void Start()
    {
        // Returning here skips the event subscriptions. OnDestroy's removals then do nothing,
        // because removing a handler that was never added has no effect in C#.
        if (GAEHelper.AppConfig.leaderboardSettings == null) {
            leash.core.logging.StaticLogEmitter.Error(
                leash.core.logging.LogGroups.Social,
                "FriendsLeaderboard", "Start",
                "GAEHelper.Definitions.leaderboardSettings is null, leaderboard won't work."
            );

            if (Singleton<UIPopupManager>.Instance != null) {
                var popup = Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.OKPopup);
                if (popup != null) {
                    var init = popup.GetComponent<UISystemDialog>();
                    if (init != null) {
                        init.Init("#LeaderboardErrorTitle", "#LeaderboardErrorDescription");
                    }
                }
            }
            return;
        }

        // Under-age players, or a present Facebook kill switch, hide the whole invite tab.
        // Otherwise email and SMS are gated separately by their own kill switch and country list.
        if (!zCurrentUser.instance.IsOfAge || Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.FACEBOOK))
        {
            UIGlobal.setActiveSafe( InvitesTab , false );
        }
        else
        {
            UIGlobal.setActiveSafe(EmailButton, CanShowEmailInvite());
            UIGlobal.setActiveSafe(SMSButton, CanShowSMSInvite());
        }

        RefreshEntries();

        var facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        var scoreManager    = SubsystemContainerSingleton<GameSystems>.Get<IScoreManager>();

        // Removed again in OnDestroy; both handlers rebuild the whole list.
        scoreManager.Updated += OnScoresUpdated;
        facebookManager.LoggedInStatusChanged += OnLoggedInStatusChanged;

        // The HasSeenLeaderboard flag is saved locally and to the server, and the event raised,
        // only for logged-in players.
        if (SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn)
        {
            zCurrentUser.instance.setBool("HasSeenLeaderboard", true, UserDataStore.LocalAndServer);
            zCurrentUser.instance.save( UserDataStore.LocalAndServer, "Friend Leaderboard Initialized" );
            
            ZEventSystem.Raise(new LeaderboardOpenedEvent());
        }
    }

    void OnDestroy()
    {
        var facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        var scoreManager    = SubsystemContainerSingleton<GameSystems>.Get<IScoreManager>();

        scoreManager.Updated                  -= OnScoresUpdated;
        facebookManager.LoggedInStatusChanged -= OnLoggedInStatusChanged;
    }

    void OnScoresUpdated()
    {
        RefreshEntries();
    }

    void OnLoggedInStatusChanged(bool isLoggedIn)
    {
        RefreshEntries();
    }

    void RefreshEntries()
    {
        RemoveAllEntries();

        var playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

        // Adding 1 turns the furthest level's index into a level number, so it can be compared
        // with friends' map level numbers.
        var myLevelNum = playerProgress.GetFurthestUnlockedLevel().OverallLevelIndex + 1;

        var friends = GetTopFriends(myLevelNum);

        // The player's row is the only one with a null User, so this finds their rank position
        // after sorting.
        var indexOfSelf = friends.FindIndex((x) => { return x.User == null; });

        var topCount = GAEHelper.AppConfig.leaderboardSettings.topPlayersCount;
        var padding  = GAEHelper.AppConfig.leaderboardSettings.aboveAndBelowCount;

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // Example with topCount 3 and padding 2: if the player is at index 5 or less, rows run
            // from 0 through index+2 as one block. If the player is at index 10, rows 0 to 2 are
            // shown, then the divider, then rows 8 to 12 where they exist.
            if (indexOfSelf <= topCount + padding)
            {
                for (var i = 0; i < friends.Count && i < indexOfSelf + 1 + padding; i++)
                {
                    CreateEntry(i + 1, friends[i].User, friends[i].LevelIndex);
                }
            }
            else
            {
                for (var i = 0; i < friends.Count && i < topCount; i++)
                {
                    CreateEntry(i + 1, friends[i].User, friends[i].LevelIndex);
                }

                if (friends.Count > topCount)
                {
                    AddDivider();
                }

                // Because indexOfSelf is greater than topCount plus padding, this block starts at
                // topCount+1 or later, so it never repeats a top row. At least one row is left out
                // beneath the divider.
                for (var i = indexOfSelf - padding; i < friends.Count && i < indexOfSelf + 1 + padding; i++)
                {
                    CreateEntry(i + 1, friends[i].User, friends[i].LevelIndex);
                }
            }
        }
        else
        {
            // Logged out, the list holds only the player's row, so scrolling is turned off and the
            // Facebook incentive prefab is added below it when allowed.
            ScrollArea.vertical = false;

            if (friends.Count == 1)
            {
                CreateEntry(1, friends[0].User, friends[0].LevelIndex);
            }

            if (zCurrentUser.instance.IsOfAge && !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.FACEBOOK))
            {
                UIPrefabber.Build(FacebookIncentivizedPrfab, EntriesParent);
            }
        }

        // (0,1) scrolls the view to the top.
        ScrollArea.normalizedPosition = new Vector2(0, 1);
    }

    void RemoveAllEntries()
    {
        // Views are hidden and pushed onto the pool instead of destroyed, so the next rebuild can
        // reuse them.
        for (int i = 0, count = m_EntryViews.Count; i < count; i++)
        {
            var removed = m_EntryViews[i];
            removed.gameObject.SetActive(false);
            m_UnusedEntryViews.Push(removed);
        }
        m_EntryViews.Clear();

        if (m_DividerInstance != null)
        {
            m_DividerInstance.SetActive(false);
        }
    }

  private List<UserLevelPair> GetTopFriends(int myLevel)
  {
    var topFriendsWithMeFirst = new List<UserLevelPair>();
    // The player is added first with a null User. The sort below then places them among their
    // friends by level.
    topFriendsWithMeFirst.Add(new UserLevelPair(null, myLevel));

    var facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
    var scoreManager    = SubsystemContainerSingleton<GameSystems>.Get<IScoreManager>();

    if (facebookManager.IsLoggedIn)
    {
        var friends = new List<User>(facebookManager.GetFriendCount());
        facebookManager.GetFriends(friends);

        for (int i = 0, count = friends.Count; i < count; i++)
        {
            var user = friends[i];

            int level = scoreManager.GetMapLevelNumberForUser(user.Id);

            topFriendsWithMeFirst.Add(new UserLevelPair(user, level));
        }
    }

    // Sorts by level from highest to lowest. List.Sort is not stable, so friends with equal
    // levels, including the player, may come out in any order.
    topFriendsWithMeFirst.Sort(
      (x, y) => {
        return y.LevelIndex - x.LevelIndex;
      });

    return topFriendsWithMeFirst;
    }


    void CreateEntry(int rank, User user, int level)
    {

        FriendsLeaderboardEntry entry = null;

        if (m_UnusedEntryViews.Count > 0)
        {
            entry = m_UnusedEntryViews.Pop();
            // Moving the reused view to the end keeps sibling order matching creation order, so
            // ranks show top to bottom.
            entry.transform.SetAsLastSibling();
            entry.gameObject.SetActive(true);
        }
        else
        {
            var instance = UIPrefabber.Build(FriendEntryPrefab, EntriesParent);

            entry = instance.GetComponent<FriendsLeaderboardEntry>();

            if (entry == null) { return; }
        }

        m_EntryViews.Add(entry);

        entry.Initialize(rank, user, level, this);
    }

    void AddDivider()
    {
        if (m_DividerInstance == null)
        {
            m_DividerInstance = UIPrefabber.Build(DividerPrefab, EntriesParent);
        }
        // Moved to the end so that it sits below the top block created just before it.
        m_DividerInstance.transform.SetAsLastSibling();
        m_DividerInstance.gameObject.SetActive(true);
    }

	private bool CanShowEmailInvite()
	{
		return !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.EmailInvites) &&
               !IsCountryBlacklisted(
               	SubsystemContainerSingleton<GameSystems>.Get<ILocationManager>().GetGeoLocatedCountry(),
               	Config.getValue<string>("DisabledEmailInviteCountries", string.Empty)
               );
	}

	private bool CanShowSMSInvite()
	{
		return !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.SMSInvites) &&
               !IsCountryBlacklisted(
               	SubsystemContainerSingleton<GameSystems>.Get<ILocationManager>().GetGeoLocatedCountry(),
               	Config.getValue<string>("DisabledSMSInviteCountries", string.Empty)
               );
	}

	private bool IsCountryBlacklisted(string country, string blacklistedCountries)
	{
		// This is a plain substring test on the configured string, e.g. a value of "US,CA" matches
		// the country "US".
		return blacklistedCountries.Contains(country);
	}
}

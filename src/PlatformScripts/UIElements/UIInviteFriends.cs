/*
 * Dialog that lists the player's Facebook friends for one of four requests: ask for lives, invite,
 * ask for gate keys, or send lives. Setup(type) must run before the dialog animates in.
 * OnAnimationInBegin then fetches the list, trims it, builds one UIInviteFriendItem row per
 * friend, and sets the title and the send buttons. The select-all checkmark is shared state: it
 * sets the selection of newly built rows, any single row toggle clears it, and OnSelectAll reads
 * it to decide whether to select or deselect every row. SendAllInvites sends one request for the
 * checked rows. The callback for the message type then logs analytics and closes the dialog only
 * when the send succeeded.
 */
using com.ea.leash.events;
using leash.core;
using leash.core.facebook;
using leash.core.killswitches;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.core.time;
using leash.game.analytics;
using leash.game.facebook;
using leash.game.localization;
using leash.game.ui;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIInviteFriends : UILeashDialog
{
    public enum MessageType
    {
        RequestLife,
        Invite,
        RequestViralGateKey,
        SendLife
    }

    public GameObject friendGiftPrefab;

    public TMPro_LocalizedLabel title;

    public GameObject grid;

    public Image selectAllCheckmark;

    public GameObject loadingIcon;

    public GameObject sendAllButton;

    public GameObject sendAllIncentivizedButton;

    public TMPro_LocalizedLabel m_BottomTextLabel;

    [SerializeField]
    private UIInviteFriends.MessageType messageType;

    /// <summary>
    /// Friends chosen for the current type, capped at 50 entries by Setup.
    /// </summary>
    private List<User> m_FriendsList;

    /// <summary>
    /// Rows built by refreshRequestList, used for select-all and counting. Friends filtered out for
    /// key requests have no row.
    /// </summary>
    private List<UIInviteFriendItem> m_FriendItems = new List<UIInviteFriendItem>();

    /// <summary>
    /// True only for Invite on a platform with incentivized invites, while the player has not yet
    /// reached the invite goal. It switches which send button is shown.
    /// </summary>
    private bool m_bIncentivized;

    public static bool IsNewInviteSystemEnabled()
    {
        return Config.getValue<bool>("EnableInGameInviteSystem", true);
    }

    public static bool AnyFriendsAvailableForRequest()
    {
        // Uses the same gift-eligibility filter as the SendLife list, regardless of which message
        // type the dialog will use.
        List<User> giftableFriendsList = UIInviteFriends.getGiftableFriendsList();
        return giftableFriendsList != null && giftableFriendsList.Count > 0;
    }

    public void Setup(UIInviteFriends.MessageType eMessageType)
    {
        this.messageType = eMessageType;
    }

    public override void OnAnimationInBegin()
    {
        base.OnAnimationInBegin();
        // Rebuilds everything each time the dialog animates in, using the message type stored by
        // the public Setup.
        this.Setup();
    }

    private static List<User> getInstalledFriendsList()
    {
        List<User> list = new List<User>();
        SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().GetFriends(list);
        return list;
    }

    private static List<User> getGiftableFriendsList()
    {
        List<User> list = new List<User>();
        // Keeps only friends for whom the gift manager allows sending lives.
        SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().GetFriends(list, (User user) => SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().CanSendLivesToFriend(user.Id));
        return list;
    }

    private void Setup()
    {
        this.m_bIncentivized = false;
        if (this.messageType == UIInviteFriends.MessageType.Invite && zFriendFlixUser.PlatformHasIncentivizedInvites())
        {
            int numInvitesNeededForIncentivedCoins = zFriendFlixUser.GetNumInvitesNeededForIncentivedCoins();
            int @int = ZUserKeys.GetInt("NumIncentivizedInvites", 0);
            int num = numInvitesNeededForIncentivedCoins - @int;
            int numCoinsForIncentivizedInvites = zFriendFlixUser.GetNumCoinsForIncentivizedInvites();
            string text = string.Empty;
            // For example, with 5 invites needed and 3 sent, num is 2 and the label shows 2
            // alongside the coin reward. With 5 sent, the flag is false and the label is cleared.
            this.m_bIncentivized = (@int < numInvitesNeededForIncentivedCoins);
            if (this.m_bIncentivized)
            {
                text = PetsLocalization.Get("strings", "#Invite_For_Coins", new object[]
                {                    
                    num.ToString(),
                    numCoinsForIncentivizedInvites.ToString()
                });
            }
            UIGlobal.setLabelTextSafe(this.m_BottomTextLabel, text);
        }
        // For every type other than Invite the flag stays false, so the plain send button is
        // shown.
        UIGlobal.setActiveSafe(this.sendAllButton, !this.m_bIncentivized);
        UIGlobal.setActiveSafe(this.sendAllIncentivizedButton, this.m_bIncentivized);
        if (this.messageType == UIInviteFriends.MessageType.SendLife)
        {
            this.m_FriendsList = UIInviteFriends.getGiftableFriendsList();
        }
        else
        {
            this.m_FriendsList = UIInviteFriends.getInstalledFriendsList();
        }
        // With no friends to show, the dialog closes immediately and no rows or title are set.
        if (this.m_FriendsList.Count == 0)
        {
            this.CloseDialog();
            return;
        }
        // For example, 80 friends gives count 30, removed from index 50 on. The cut happens before
        // AIUtils.Shuffle, so only the first 50 returned by GetFriends can appear.
        if (this.m_FriendsList.Count > 50)
        {
            int count = this.m_FriendsList.Count - 50;
            this.m_FriendsList.RemoveRange(50, count);
        }
        this.m_FriendsList = new List<User>(AIUtils.Shuffle<User>(this.m_FriendsList, null));
        bool isLoggedIn = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn;
        // Turning the select-all checkmark on first makes every row that refreshRequestList builds
        // start selected. When not logged in, no rows are built.
        if (isLoggedIn)
        {
            UIGlobal.setActiveSafe(this.selectAllCheckmark, true);
            this.refreshRequestList();
        }
        // SendLife has no case, so its title is left as it was.
        switch (this.messageType)
        {
            case UIInviteFriends.MessageType.RequestLife:
                this.SetTitle("#Ask_For_Lives");
                return;
            case UIInviteFriends.MessageType.Invite:
                this.SetTitle("#Invite_Your_Friends");
                return;
            case UIInviteFriends.MessageType.RequestViralGateKey:
                this.SetTitle("#Ask_For_Keys");
                return;
            default:
                return;
        }
    }

    private void SetTitle(string sTitle)
    {
        if (this.title != null)
        {
            this.title.LocalizedString = PetsLocalization.CreateLocString("strings", sTitle, new object[0]);
        }
    }

    public void SendAllInvites()
    {
        List<User> list = new List<User>();
        // Reads the selection from the grid's child rows rather than from m_FriendItems.
        UIInviteFriendItem[] componentsInChildren = this.grid.GetComponentsInChildren<UIInviteFriendItem>();
        foreach (UIInviteFriendItem uIInviteFriendItem in componentsInChildren)
        {
            if (uIInviteFriendItem.IsSelected)
            {
                list.Add(uIInviteFriendItem.Friend);
            }
        }
        List<string> list2 = new List<string>();
        for (int j = 0; j < list.Count; j++)
        {
            list2.Add(list[j].Id);
        }
        LeashAppRequestData leashAppRequestData = null;
        SendAppRequestCallback callback = null;
        string message = string.Empty;
        // Each type pairs its own request payload, completion callback and message. SendLife uses
        // the multiple-recipient title.
        switch (this.messageType)
        {
            case UIInviteFriends.MessageType.RequestLife:
                leashAppRequestData = new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.life, 1);
                callback = new SendAppRequestCallback(this.RequestLifeRequestFinished);
                message = GiftRequestedAppRequestData.Title;
                break;
            case UIInviteFriends.MessageType.Invite:
                leashAppRequestData = new InviteAppRequestData();
                callback = new SendAppRequestCallback(this.InviteRequestCallback);
                message = InviteAppRequestData.Title;
                break;
            case UIInviteFriends.MessageType.RequestViralGateKey:
                leashAppRequestData = new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.unlocklevelset, zFriendFlixUser.getNextLevelSet());
                callback = new SendAppRequestCallback(this.RequestViralGateKeyRequestFinished);
                message = GiftRequestedAppRequestData.Title;
                break;
            case UIInviteFriends.MessageType.SendLife:
                leashAppRequestData = new GiftReceivedAppRequestData(zFriendFlixUser.GiftTypes.life, 1);
                callback = new SendAppRequestCallback(this.SendLifeRequestFinished);
                message = GiftReceivedAppRequestData.MultipleRecipientTitle;
                break;
        }
        SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().SendAppRequest(list2, leashAppRequestData, message, callback);
        // The request time is stored and the interstitial ad is loaded as soon as the request is
        // handed off, before its result is known.
        zCurrentUser.instance.setString("UTCDateTimeOfLastUserRequest", TimeUtils.DateTimeToString(AppTime.Now), UserDataStore.LocalAndServer);
        zAdManager.instance.LoadInterstitialAd(InterstitialAdLocation.POST_REQUEST_SEND);
    }

    private void RequestLifeRequestFinished(SendAppRequestResult result)
    {
        AnalyticsService.LogCustomEvent_FBRequest("No Lives Prompt", result, "Request Life");
        // On cancel or failure the dialog stays open and no request date is saved.
        if (!this.CheckAppRequestResult(result))
        {
            return;
        }
        ZUserKeys.SetDate("LastFBEnergyRequestDate", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK");
        this.CloseDialog();
    }

    private void RequestViralGateKeyRequestFinished(SendAppRequestResult result)
    {
        AnalyticsService.LogCustomEvent_FBRequest("No Lives Prompt", result, "Request Level Set");
        if (!this.CheckAppRequestResult(result))
        {
            return;
        }
        this.CloseDialog();
    }

    private void SendLifeRequestFinished(SendAppRequestResult result)
    {
        AnalyticsService.LogCustomEvent_FBRequest("Send Lives", result, zFriendFlixUser.GiftTypes.life.ToString());
        if (!this.CheckAppRequestResult(result))
        {
            return;
        }
        // Only friends the result reports as sent to are marked. A null list skips the date, the
        // analytics event and the close.
        IEnumerable<string> friendsSentTo = result.FriendsSentTo;
        if (friendsSentTo == null)
        {
            return;
        }
        IGiftManager iGiftManager = SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>();
        foreach (string current in friendsSentTo)
        {
            iGiftManager.SetLivesSentToFriend(current);
        }
        ZUserKeys.SetDate("LastFBSendEnergyDate", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK");
        AnalyticsEventData analyticsEventData = Analytics.CreateEventData(SynergyTrackingEventType.EVT_IGE_GIFT_SENT);
        if (analyticsEventData != null)
        {
            analyticsEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, zFriendFlixUser.GiftTypes.life.ToString());
            analyticsEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, result.GetQuantitySent().ToString());
            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEvent(analyticsEventData);
        }
        this.CloseDialog();
    }

    private void InviteRequestCallback(SendAppRequestResult result)
    {
        AnalyticsService.LogCustomEvent_FBRequest("No Lives Prompt", result, "Invite Friend");
        if (!this.CheckAppRequestResult(result))
        {
            return;
        }
        this.CloseDialog();
    }

    private bool CheckAppRequestResult(SendAppRequestResult result)
    {
        // A cancel returns false without any message. A failure also raises
        // ShowConnectionRequiredEvent, and every other status counts as success.
        if (result.Status == Status.Canceled)
        {
            return false;
        }
        if (result.Status == Status.Fail)
        {
            ZEventSystem.Raise(new ShowConnectionRequiredEvent());
            return false;
        }
        return true;
    }

    private void refreshRequestList()
    {
        // Clears the old rows and m_FriendItems before building, so repeated Setup calls never
        // stack duplicate rows.
        UIGlobal.DestroyChildren(this.grid.gameObject);
        Resources.UnloadUnusedAssets();
        this.m_FriendItems.Clear();
        List<User> list = new List<User>(this.m_FriendsList);
        Dictionary<string, object> dictionary = zCurrentUser.instance.getDictionary("UnlockedLevelSetGifts", UserDataStore.LocalAndServer);
        foreach (User current in list)
        {
            bool flag = true;
            // For key requests, friends whose id already appears in the saved
            // UnlockedLevelSetGifts dictionary get no row.
            if (this.messageType == UIInviteFriends.MessageType.RequestViralGateKey)
            {
                string id = current.Id;
                if (dictionary != null && dictionary.ContainsKey(id))
                {
                    flag = false;
                }
            }
            if (flag)
            {
                GameObject gameObject = SceneUtilities.AddChild(this.grid, this.friendGiftPrefab);
                UIInviteFriendItem componentInChildren = gameObject.GetComponentInChildren<UIInviteFriendItem>();
                if (componentInChildren != null)
                {
                    componentInChildren.SetupInviteItem(current, this.messageType, new UIInviteFriendItem.OnFriendItemToggled(this.onFriendToggle));
                    // Each new row copies the current select-all state.
                    componentInChildren.SetSelected(this.selectAllCheckmark.IsActive());
                }
                this.m_FriendItems.Add(componentInChildren);
            }
        }
    }

    /// <summary>
    /// nTotal counts every built row, and nTotalEnabled counts only the checked ones.
    /// </summary>
    private void CountFriendsEnabled(out int nTotal, out int nTotalEnabled)
    {
        nTotalEnabled = 0;
        for (int i = 0; i < this.m_FriendItems.Count; i++)
        {
            if (this.m_FriendItems[i].IsSelected)
            {
                nTotalEnabled++;
            }
        }
        nTotal = this.m_FriendItems.Count;
    }

    private void onFriendToggle()
    {
        // Any single toggle clears select-all, even when every row ends up checked, so the next
        // OnSelectAll selects all rows.
        UIGlobal.setActiveSafe(this.selectAllCheckmark, false);
    }

    public void OnSelectAll()
    {
        // An active checkmark means deselect everything. An inactive or missing checkmark means
        // select everything.
        if (this.selectAllCheckmark != null && this.selectAllCheckmark.IsActive())
        {
            this.SelectAll(false);
            return;
        }
        this.SelectAll(true);
    }

    private void SelectAll(bool value)
    {
        UIGlobal.setActiveSafe(this.selectAllCheckmark, value);
        for (int i = 0; i < this.m_FriendItems.Count; i++)
        {
            this.m_FriendItems[i].SetSelected(value);
        }
    }
}

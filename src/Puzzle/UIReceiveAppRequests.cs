/*
 * Lists Facebook gift app requests in a message-center dialog. OnEnable subscribes to the Facebook
 * manager and refreshes. When the player is logged in, RefreshRequestList marks requests read and
 * reads the cached requests. It keeps only the first life request per sender, and only from
 * senders who can be gifted, and spawns one UIFriendGift view per request into the grid. A fulfill
 * click either sends a life back or records the request as pending, deletes it and may send a
 * request of its own. A successful deletion marks the view fulfilled, and the view leaves m_Views
 * only after its dismiss animation.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

using leash.core.time;
using leash.core.subsystems;
using leash.core.localization;
using leash.core.facebook;
using leash.game.facebook;
using leash.game.progress;
using leash.game.util;

public class UIReceiveAppRequests : leash.game.ui.UILeashDialog
{
    private class AppRequestComponent
    {
        public GiftAppRequestData m_AppRequest;
        public UIFriendGift m_UI;
    }
    
    public GameObject friendGiftPrefab;
    public GameObject noMessagesGroup;
    public GameObject inviteGroup;
    public GameObject facebookConnectObjects;
    public GameObject[] noMessagesButtons;
    public GameObject[] hasMessagesButtons;
    public GameObject loginGroup;
    public GameObject loadingIcon;

    public leash.core.localization.ui.TMPro_LocalizedLabel m_Title;

    public GameObject grid;

    const string kAnalyticsName = "Message Center";
    const string kAnalyticsOptionEMail = "EMail";
    const string kAnalyticsOptionSMS = "SMS";

    const int kMaxFriendsDisplayed = 50;

    /// <summary>
    /// Keyed by request, so repeated refreshes never spawn a second view for the same request.
    /// Entries are removed only in ItemDismissAnimationComplete.
    /// </summary>
    readonly Dictionary<AppRequest<GiftAppRequestData>, UIFriendGift> m_Views = new Dictionary<AppRequest<GiftAppRequestData>, UIFriendGift>();
    /// <summary>
    /// Rebuilt on every refresh; it holds the senders whose life request is already shown.
    /// </summary>
    readonly HashSet<User> m_UsersWithLifeRequests = new HashSet<User>();

    public override void OnAnimationInBegin()
    {
        base.OnAnimationInBegin();
        
        zAdManager.instance.ShowBannerAd( BannerAdLocation.MESSAGE_CENTER_DIALOG );
    }

    void OnEnable()
    {
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        // Paired with the removals in OnDisable; without them a closed dialog would keep
        // refreshing, and reopening would add the handlers twice.
        facebookManager.LoggedInStatusChanged += OnLoggedInStatusChanged;
        facebookManager.Updated += this.OnFacebookUpdated;
        
        // The events fire only on later changes, so the list is filled once on opening.
        RefreshInterface();
    }

    void OnDisable()
    {
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        facebookManager.LoggedInStatusChanged -= OnLoggedInStatusChanged;
        facebookManager.Updated -= this.OnFacebookUpdated;
    }

    public void OnInviteSMSClicked()
    {
        AnalyticsService.LogEvent_UI_Interaction( kAnalyticsName, kAnalyticsOptionSMS, string.Empty );
        NativeMessageUtil.ComposeSMS();
    }

    public void OnInviteEMailClicked()
    {
        AnalyticsService.LogEvent_UI_Interaction( kAnalyticsName, kAnalyticsOptionEMail, string.Empty );
        NativeMessageUtil.ComposeMail();
    }

    public void OnInviteFBClicked()
    {
        FacebookUtil.AppInviteFlow( kAnalyticsName );
    }

    public void FulfillButtonClicked( UIFriendGift view )
    {
        // Set the date time of last user request
        zCurrentUser.instance.setString( "UTCDateTimeOfLastUserRequest", TimeUtils.DateTimeToString(AppTime.Now), UserDataStore.LocalAndServer );

        IGiftManager giftManager = SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>();
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        User user = view.AppRequest.Info.From;
        // A friend's life request that can be answered is answered with one life. Its callback
        // deletes the request only if sending succeeded.
        if( view.AppRequest.Data.IsRequest && giftManager.CanSendLivesToFriend(user.Id) )
        {
            GiftReceivedAppRequestData data = new GiftReceivedAppRequestData( zFriendFlixUser.GiftTypes.life, 1 );
            SendAppRequestCallback cb = result => GiftReceivedRequestSent( result, view.AppRequest );
            string title = GiftReceivedAppRequestData.MakeSingleRecipientTitle( user );
            facebookManager.SendAppRequest(user.Id, data, title, cb);
        }
        else
        {
            // Mark the request as pending, so we know we shouldn't show the user again. After the life arrives, we should report
            // the fulfillment to Facebook
            SubsystemContainerSingleton<GameSystems>.Get<IMessageCenterManager>().AddPendingGiftForRequest( view.AppRequest );
            // Deleted right away, without waiting on any send below.
            DeleteAppRequest( view.AppRequest );

            // A life request reaches this branch only when CanSendLivesToFriend returned false,
            // and this asks the same question. So wantsLives can be true only for a non-request
            // item, unless the gift manager's answer changes between the two calls.
            bool wantsLives = CanSendLivesToUser( user.Id );
            if( wantsLives )
            {
                GiftRequestedAppRequestData data = new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.life, 1);
                SendAppRequestCallback cb = result =>
                {
                    // On success every recipient id is recorded with the gift manager. On Fail the
                    // connection-required screen is raised, and any other status is ignored.
                    if ( result.Status == Status.Success )
                    {
                        foreach ( string userId in result.FriendsSentTo )
                        {
                            SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().SetLivesSentToFriend(userId);
                        }
                    }
                    else if ( result.Status == Status.Fail )
                    {
                        // Require connection. the fact that Facebook is down is exposed here
                        ZEventSystem.Raise(new ShowConnectionRequiredEvent());
                    }
                };
                facebookManager.SendAppRequest(user.Id, data, GiftRequestedAppRequestData.Title, cb);
            }
        }
    }

    public void ItemDismissAnimationComplete( UIFriendGift view )
    {
        // The request is read before the view is destroyed. Dropping the entry lets a later
        // refresh create a new view if the request is still returned.
        AppRequest<GiftAppRequestData> request = view.AppRequest;
        Destroy( view.gameObject );
        m_Views.Remove( request );
    }

    public void FacebookLoginButtonClicked()
    {
        FacebookUtil.Login( LoginLocation.MessageCenter );
    }

    public override bool DoCloseBehavior()
    {
        zAdManager.instance.HideBannerAd();
        zAdManager.instance.LoadInterstitialAd( InterstitialAdLocation.MESSAGE_CENTER_DIALOG );

        // The flag is saved on the first close only, so the "mailbox_exit" billboard shows once
        // per user.
        if ( !ZUserKeys.GetBool( "HasOpenedMailbox", false ) )
        {
            ZUserKeys.SetBool( "HasOpenedMailbox", true );
            ZUserKeys.Save();

            ZEventSystem.Raise( new DisplayBillboardEvent( "mailbox_exit" ) );
        }

        return base.DoCloseBehavior();
    }

    void OnLoggedInStatusChanged( bool loggedIn )
    {
        RefreshInterface();
    }
    
    void OnFacebookUpdated( UpdateResult result )
    {
        // Failed updates leave the list as it is; successful ones refresh through
        // Samite.DispatchToMainThread, while login changes refresh directly.
        if( result.Success )
        {
            Samite.DispatchToMainThread(RefreshInterface);
        }
    }

    void RefreshInterface()
    {
        bool loggedIn = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn;

        // Refresh the invites
        if( loggedIn )
        {
            // When the player is logged out, existing views are not cleared here; only the groups
            // are toggled.
            RefreshRequestList();
        }

        // Graphics
        UIGlobal.setActiveSafe( loginGroup, !loggedIn );
        UIGlobal.setActiveSafe( inviteGroup, loggedIn );
        // The connect objects need both a logged-out state and no FACEBOOK kill switch, while
        // loginGroup ignores the kill switch.
        UIGlobal.setActiveSafe( facebookConnectObjects, !loggedIn && !Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent(leash.core.config.model.KillSwitch.FACEBOOK) );
    }

    void RefreshRequestList()
    {
        // We've checked the inbox out, everything is reviewed
        SubsystemContainerSingleton<GameSystems>.Get<IMessageCenterManager>().MarkAllRequestsAsRead();
        
        // Actually fetch the data from Facebook
        List<AppRequest<GiftAppRequestData>> cache = new List<AppRequest<GiftAppRequestData>>();
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        // GetAppRequests fills the list that is passed in.
        facebookManager.GetAppRequests(cache);
        
        // Spawn UI for the requests
        m_UsersWithLifeRequests.Clear();
        // Example: the cache holds [life request from A, life request from A, gift from B, life
        // request from C who cannot be gifted]. The loop adds views for the first A request and
        // for B. The second A is skipped by the set and C by the gift check.
        for (int i = 0, n = cache.Count; i < n; i++)
        {
            AppRequest<GiftAppRequestData> request = cache[i];
            GiftAppRequestData data = request.Data;
            
            // If we are dealing with a request, only send one request per user. Also, we should not tell the user they are getting
            // a life request if they can't send lives back
            if ( data.IsRequest ) 
            {
                User facebookUser = request.Info.From;
                if ( m_UsersWithLifeRequests.Contains( facebookUser )
                    || !(CanSendLivesToUser(facebookUser.Id) ) )
                {
                    continue;
                }
                
                m_UsersWithLifeRequests.Add(facebookUser);
            }
            
            AddRequestView(request);
        }
        
        // Show the noMessages group only when there are no requests
        UIGlobal.setActiveSafe(noMessagesGroup, (m_Views.Count < 1));
    }

    void SetViewAsFulfilled( AppRequest<GiftAppRequestData> request )
    {
        UIFriendGift view;
        if( m_Views.TryGetValue( request, out view ) )
        {
            view.SetFulfilled( true );
        }
    }
    
    void AddRequestView( AppRequest<GiftAppRequestData> request )
    {
        if( m_Views.ContainsKey( request ) )
        {
            return;
        }
        
        var o = (GameObject)Instantiate( friendGiftPrefab );
        // Passing false keeps the prefab's local layout under the grid instead of its world
        // position.
        o.transform.SetParent( grid.transform, false );
        UIFriendGift view = o.GetComponent<UIFriendGift>();
        // The view is registered before Setup, so it is in the dictionary during its own setup.
        m_Views.Add( request, view );
        view.Setup( this, request );
    }

    bool CanSendLivesToUser( string id )
    {
        return SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().CanSendLivesToFriend( id );
    }
    
    /// <summary>
    /// Returns true only when the gift type is life and the gift manager allows sending to the
    /// sender; the last two checks ask the same question.
    /// </summary>
    bool ShouldSendLivesAfterAcceptingLives(AppRequest<GiftAppRequestData> request)
    {
        if (request.Data.GiftType != zFriendFlixUser.GiftTypes.life)
        {
            return false;
        }
        
        if (!SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().CanSendLivesToFriend(request.Info.From.Id))
        {
            return false;
        }

        return CanSendLivesToUser(request.Info.From.Id);
    }
    
    void GiftReceivedRequestSent( SendAppRequestResult result, AppRequest<GiftAppRequestData> requestToDelete )
    {
        // Every result is logged, but only a success records the sent life and deletes the
        // request.
        AnalyticsService.LogCustomEvent_FBRequest( kAnalyticsName, result, zFriendFlixUser.GiftTypes.life.ToString() );
        
        // Only delete the request if it was successfully sent
        if (result.Status != Status.Success)
        {
            return;
        }
        
        SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().SetLivesSentToFriend(requestToDelete.Info.From.Id);
        DeleteAppRequest(requestToDelete);
    }

    /// <summary>
    /// Same as above for the request variant, except that no life is recorded as sent.
    /// </summary>
    void GiftRequestedRequestSent( SendAppRequestResult result, AppRequest<GiftAppRequestData> requestToDelete )
    {
        // Log stats
        AnalyticsService.LogCustomEvent_FBRequest( kAnalyticsName, result, "Request Life" );
        
        // Only delete the request if it was successfully sent
        if (result.Status != Status.Success)
        {
            return;
        }
        
        DeleteAppRequest(requestToDelete);
    }

    void DeleteAppRequest( AppRequest<GiftAppRequestData> request )
    {
        // A successful delete marks the view fulfilled but keeps it listed; a failure raises the
        // connection-required screen. If the view was already removed, TryGetValue simply finds
        // nothing.
        SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().DeleteAppRequest( request, result => {
            if( result )
            {
                SetViewAsFulfilled( request );
            }
            else
            {
                // Require connection
                ZEventSystem.Raise( new ShowConnectionRequiredEvent() );
            }
        } );
    }
}

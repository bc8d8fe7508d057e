/*
 * Drives the saga map's heads-up display: resource meters, promo, upsell, cross-promo and mail
 * buttons, and the message count and leaderboard badges. OnEnable publishes the instance through
 * Get, subscribes to message center, login and event bank notifications, then refreshes every
 * meter and button. OnDisable undoes those subscriptions and stops the promo badge coroutine. The
 * top elements are reparented under one of two anchors depending on whether a banner ad is
 * showing. In the OrangeThroneMap game state the carrot and move meters replace the coin and life
 * meters, and the cross-promo, promo and mail buttons are hidden.
 */
using UnityEngine;
using System.Collections;
using leash.core.config.model;
using leash.core.facebook;
using leash.core.killswitches;
using leash.core.localization.ui;
using leash.core.logging;
using static leash.core.network.GAEHelper;
using leash.core.subsystems;
using leash.game;
using leash.game.facebook;
using leash.game.facebook.requests;
using leash.game.network;
using leash.game.progress;
using leash.game.state;
using leash.game.ui;
using leash.game.upsell;

public class MapHud : MonoBehaviour
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.UI, "MapHud");
	private static LogEmitter Log {get{return s_Log;}}
	
    /// <summary>
    /// Set to this instance in every OnEnable, so the most recently enabled MapHud is the one
    /// returned.
    /// </summary>
    public static MapHud Get { get; private set; }
	
	public Transform m_NoAdAnchor;
	public Transform m_BelowAdAnchor;
	public Transform m_TopElements;
	
	public GameObject m_VideoAdButton;
	
    public GameObject m_UniversalPromos;
    public GameObject m_PromoBadge;
	
	public GameObject m_NewMessagesObject;
	public TMPro_LocalizedLabel m_MessageCountLabel;
	public GameObject m_HighlightBadge;
	
	public GameObject m_XpromoButton;
	
	// Upsells
    public GameObject m_UpsellButton;
    
    public Transform m_HeartDooberTarget;
    public Transform m_CoinDooberTarget;
	
	public Transform m_MovesDooberTarget;
	public Transform m_CarrotsDooberTarget;
	
	public Transform m_OffscreenDooberTarget;
	
	public GameObject m_LifeMeter;
	public GameObject m_CoinMeter;
	public GameObject m_CarrotMeter;
	public GameObject m_MoveMeter;
    
    public GameObject m_MailIcon;
    
    public float m_ToggledButtonAlphaOff = 0.5f;
    
    /// <summary>
    /// Unlike MapCharacter, the bank exists from construction, so OnEnable can add listeners to it
    /// and OnDisable can remove them without null checks.
    /// </summary>
    private ZEventBank m_EventBank = new ZEventBank();
	
	/// <summary>
	/// Handle of the running badge poll; null when none is running.
	/// </summary>
	private Coroutine m_PromoBadgeCoroutine;
	
	/// <summary>
	/// Does nothing when no poll is running, and clears the handle so a second call is a no-op.
	/// </summary>
	private void StopPromoBadging()
	{
		if (m_PromoBadgeCoroutine != null)
		{
			StopCoroutine(m_PromoBadgeCoroutine);
			m_PromoBadgeCoroutine = null;
		}
	}
	
	void Awake()
	{
		// send the video ad location if this button exists
		if (m_VideoAdButton != null)
		{
			UIVideoAdButton videoButton = m_VideoAdButton.GetComponent<UIVideoAdButton>();
			if (videoButton != null)
			{
				videoButton.Location = AdLocation.SagaMap;
			}
		}
		
		// Same anchor rule as OnBannerAdEvent; passing false to SetParent keeps the local layout
		// relative to the new anchor.
		if (zAdManager.instance.IsBannerAdShowing() == true)
		{
			m_TopElements.SetParent(m_BelowAdAnchor, false);
		}
		else
		{
			m_TopElements.SetParent(m_NoAdAnchor, false);
		}
	}
	
	/// <summary>
	/// Polls once a second until stopped. The badge shows only when the managed promo id differs
	/// from the last seen id, promo content is ready, and the player has reached the introductory
	/// level count. If the progress subsystem is missing, the badge stays on once the first two
	/// checks pass.
	/// </summary>
	IEnumerator CheckIEPromoBadging()
	{
		StopCoroutine("CheckIEPromoBadging");
		
		while (true)
		{
			if (m_PromoBadge != null)
			{
				bool showBadge = true;
				
				int lastSeenPromo = zCurrentUser.instance.getInt("LastSeenIEPromoID", 0, UserDataStore.LocalAndServer);
				if (Upsight.getManagedInt("ie_promo_id") == lastSeenPromo)
				{
					showBadge = false;
				}
				else if (Upsight.isContentReadyForBillboardWithScope("ie_promo") == false)
				{
					showBadge = false;
				}
				else
				{
					IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
					if (playerProgress != null)
					{
						// Adding 1 turns the zero-based index into a level count: an index of 4
						// gives 5, which passes when the introductory count is 5.
						showBadge = playerProgress.GetFurthestUnlockedLevel().OverallLevelIndex+1 >= PlayerProgress.GetIntroductoryLevelCount();
					}
				}
				
				m_PromoBadge.SetActive(showBadge);
			}
			yield return new WaitForSeconds(1);
		}
	}
	
	/// <summary>
	/// Subscriptions come first; the refresh calls that follow read the current state directly, so
	/// the HUD is correct even before any event arrives.
	/// </summary>
	void OnEnable()
	{
		Get = this;
        
		IMessageCenterManager mcMgr = SubsystemContainerSingleton<GameSystems>.Get<IMessageCenterManager>();
		mcMgr.UnreadRequestsChanged += OnUnreadRequestCountUpdated;
		
		IFacebookManager fbMgr = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
		fbMgr.LoggedInStatusChanged += OnLoggedInStatusChanged;
		
		m_EventBank.Add( new ZEventBank.ListenerSet[]
		{
			ZEventBank.Listener<BannerAdEvent>(this.OnBannerAdEvent),
			ZEventBank.Listener<LeaderboardOpenedEvent>(this.OnLeaderboardOpened),
			ZEventBank.Listener<LivesUpdatedEvent>(OnLivesUpdatedEvent),
			ZEventBank.Listener<ManagedVariablesUpdateEvent>(OnManagedVariablesUpdateEvent),
			ZEventBank.Listener<UpsellPromotionEndEvent>(OnUpsellPromotionEndEvent)
		});
		
		SetupMessageCount();
		
		ConfigureForOrangeThrone();
		
		ToggleXpromoButton();
        ToggleIEpromoButton();
        ToggleUpsellButton();
		ToggleMessageCenterButton();
	}
	
	void ConfigureForOrangeThrone()
	{
		// Exactly one pair of meters is active: carrots and moves in this mode, coins and lives
		// otherwise.
		bool orangeMode = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState == eStates.OrangeThroneMap;
		
		m_CarrotMeter.SetActive(orangeMode);
		m_MoveMeter.SetActive(orangeMode);
		
		m_CoinMeter.SetActive(!orangeMode);
		m_LifeMeter.SetActive(!orangeMode);
	}
	
	/// <summary>
	/// Mirrors OnEnable so that a disabled HUD receives no further callbacks and no badge poll is
	/// left running.
	/// </summary>
	void OnDisable()
	{
		m_EventBank.RemoveAll();
		
		IMessageCenterManager mcMgr = SubsystemContainerSingleton<GameSystems>.Get<IMessageCenterManager>();
		mcMgr.UnreadRequestsChanged -= OnUnreadRequestCountUpdated;
		
		IFacebookManager fbMgr = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
		fbMgr.LoggedInStatusChanged -= OnLoggedInStatusChanged;
		
        StopPromoBadging();
	}
	
	/// <summary>
	/// Refreshes the three promo and upsell buttons on any focus change; the mail icon is only set
	/// in OnEnable.
	/// </summary>
	public void OnApplicationFocus(bool focus)
	{
		ToggleXpromoButton();
        ToggleIEpromoButton();
        ToggleUpsellButton();
	}
	
	/// <summary>
	/// Ignored when the UI subsystem is missing or the HUD is not clickable.
	/// </summary>
	public void ShowMetaMap()
	{
		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		if (uiGlobal == null || uiGlobal.GetHudIsClickable() == false)
		{
			return;
		}
		
		Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.SlideOutSagaMenu);
		AnalyticsService.LogEvent_UI_Interaction("In-Game Menu", "Open MetaMap", string.Empty);
	}
	
	public void ShowXPromoPopup()
	{
		// When offline, a connection-required event is raised instead. When online, the billboard
		// depends on whether the promoted app is installed, and nothing happens if the manager
		// instance is null.
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			UpsightSystemManager usys = UpsightSystemManager.instance;
			if (usys != null)
			{
				if (usys.IsAppInstalled(usys.GetXpromoAppID()) == true)
				{
					ZEventSystem.Raise(new DisplayBillboardEvent("xpromo_play"));
				}
				else
				{
					ZEventSystem.Raise(new DisplayBillboardEvent("xpromo_download"));
				}
			}
		}
		else
		{
			ZEventSystem.Raise(new ShowConnectionRequiredEvent());
		}
	}
	
	public void ShowUpsellPopup()
	{
		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		if (uiGlobal == null || uiGlobal.GetHudIsClickable() == false)
		{
			return;
		}
		
		// The dialog is queued even when there is no active upsell; it is set up only when both
		// the dialog component and the upsell exist.
		GameObject uiObject = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.UpsellDialog);
		UIUpsellDialog uiUpsellDialog = uiObject.GetComponent<UIUpsellDialog>();
		
		IUpsellManager upsellMgr = SubsystemContainerSingleton<GameSystems>.Get<IUpsellManager>();
		Upsell activeUpsell = upsellMgr.GetActiveUpsell();
		
		if (uiUpsellDialog != null && activeUpsell != null)
		{
			uiUpsellDialog.Setup(activeUpsell);
		}
	}
	
	/// <summary>
	/// All heart and life types share the heart target. Any type not listed falls to the offscreen
	/// target with a false flag, while every listed type gets true.
	/// </summary>
	public DooberTarget GetDooberTarget(zFriendFlixUser.GiftTypes type)
	{
		switch(type)
		{
		    case zFriendFlixUser.GiftTypes.life:
		    case zFriendFlixUser.GiftTypes.GoldenHeart:
		    case zFriendFlixUser.GiftTypes.SilverHeart:
            case zFriendFlixUser.GiftTypes.DiamondHeart:
            case zFriendFlixUser.GiftTypes.InfiniteLives:
			    return new DooberTarget(m_HeartDooberTarget, true);
		    case zFriendFlixUser.GiftTypes.Coins:
			    return new DooberTarget(m_CoinDooberTarget, true);
			case zFriendFlixUser.GiftTypes.ExtraMoves:
				return new DooberTarget(m_MovesDooberTarget, true);
			case zFriendFlixUser.GiftTypes.Carrots:
				return new DooberTarget(m_CarrotsDooberTarget, true);
			default:
				return new DooberTarget(m_OffscreenDooberTarget, false);
		}
	}
	
	public void MessagesButtonClicked()
	{
		if (SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().GetHudIsClickable() == true)
		{
			Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.MessageCenter);
		}
	}
	
	/// <summary>
	/// Lives and managed variable updates can change the cross-promo button's visibility, so both
	/// handlers re-run its check.
	/// </summary>
	void OnLivesUpdatedEvent(LivesUpdatedEvent e)
	{
		ToggleXpromoButton();
	}
	
	void OnManagedVariablesUpdateEvent(ManagedVariablesUpdateEvent e)
	{
		ToggleXpromoButton();
	}
	
	void OnUpsellPromotionEndEvent(UpsellPromotionEndEvent e)
	{
		ToggleUpsellButton();
	}
	
	/// <summary>
	/// Shown only when the manager exists, reports cross-promo enabled, and the game is not in
	/// OrangeThroneMap.
	/// </summary>
	void ToggleXpromoButton()
	{
		UpsightSystemManager upsight = UpsightSystemManager.instance;
		
		bool orangeMode = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState == eStates.OrangeThroneMap;
		
		if (upsight != null && upsight.IsXpromoEnabled() == true && !orangeMode)
		{
			m_XpromoButton.SetActive(true);
		}
		else
		{
			m_XpromoButton.SetActive(false);
		}
	}
	
	void ToggleIEpromoButton()
	{
		UpsightSystemManager upsight = UpsightSystemManager.instance;
		
		bool orangeMode = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState == eStates.OrangeThroneMap;
		
		// Each enabled refresh stops any existing poll before starting a new one, so a single
		// badge poll runs at a time even across repeated focus changes.
		if (upsight != null && upsight.IsIEpromoEnabled() == true && !orangeMode)
		{
			m_UniversalPromos.SetActive(true);
			StopPromoBadging();
			m_PromoBadgeCoroutine = StartCoroutine(CheckIEPromoBadging());
		}
		else
		{
			StopPromoBadging();
			m_UniversalPromos.SetActive(false);
		}
	}
	
	void ToggleMessageCenterButton()
	{
		bool orangeMode = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState == eStates.OrangeThroneMap;
		
		// The mail icon is hidden while the FACEBOOK kill switch is present or in OrangeThroneMap.
		bool gameBlocked = Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.FACEBOOK);
		UIGlobal.setActiveSafe(m_MailIcon, !gameBlocked && !orangeMode);
	}
	
	void OnApplicationPause(bool bPause)
	{
		// Only resuming triggers a refresh, and only of the cross-promo button.
		if (!bPause)
		{
			ToggleXpromoButton();
		}
	}
	
	void OnLeaderboardOpened(LeaderboardOpenedEvent e)
	{
		// Hides the badge immediately; SetupMessageCount recomputes it on the next unread count or
		// login change.
		UIGlobal.setActiveSafe(m_HighlightBadge, false);
	}
	
	void OnBannerAdEvent(BannerAdEvent e)
	{
		if (e.Showing == true)
		{
			m_TopElements.SetParent(m_BelowAdAnchor, false);
		}
		else
		{
			m_TopElements.SetParent(m_NoAdAnchor, false);
		}
	}
	
	/// <summary>
	/// The count argument is ignored; SetupMessageCount rereads the count from the manager.
	/// </summary>
	void OnUnreadRequestCountUpdated(int numRequests)
	{
		SetupMessageCount();
	}
	
	void OnLoggedInStatusChanged(bool isLoggedIn)
	{
		SetupMessageCount();
	}
	
	/// <summary>
	/// Updates two independent badges. The count badge shows the unread request count, for example
	/// "3", only when it is above zero and the user is logged in. The leaderboard highlight badge
	/// is handled second. A missing progress subsystem logs an error and leaves that badge
	/// unchanged.
	/// </summary>
	void SetupMessageCount()
	{
		if (m_NewMessagesObject != null)
		{
			IMessageCenterManager gameMsgCenterMgr = SubsystemContainerSingleton<GameSystems>.Get<IMessageCenterManager>();
			int reqCount = gameMsgCenterMgr.UnreadAppRequestCount;
			
			IFacebookManager fbMgr = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
			
			if (reqCount > 0 && fbMgr.IsLoggedIn)
			{
				m_NewMessagesObject.SetActive(true);
				m_MessageCountLabel.text = reqCount.ToString();
			}
			else
			{
				m_NewMessagesObject.SetActive(false);
			}
		}
		
		if (m_HighlightBadge != null)
		{
			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			if (playerProgress == null)
			{
				Log.Error("SetupMessageCount", "PlayerProgress subsystem not present at this point");
				return;
			}
	
			LevelRuntime curLevel = playerProgress.GetFurthestUnlockedLevel();
			
			// All four conditions must hold. With minLevelForBadge set to 10, an OverallLevelIndex
			// of 9 counts as level 10 and qualifies. Once the leaderboard has been seen, the
			// stored flag keeps the badge off.
			if (AppConfig.leaderboardSettings != null &&
				curLevel.OverallLevelIndex+1 >= AppConfig.leaderboardSettings.minLevelForBadge &&
				Facebook.Unity.FB.IsLoggedIn &&
				zCurrentUser.instance.getBool("HasSeenLeaderboard", false, UserDataStore.LocalAndServer) == false)
			{
				m_HighlightBadge.SetActive(true);
			}
			else
			{
				m_HighlightBadge.SetActive(false);
			}
		}
	}
	
    /// <summary>
    /// Shown only when an active upsell exists and has started. It is refreshed on enable, on focus
    /// changes and when a promotion ends.
    /// </summary>
    void ToggleUpsellButton()
    {
        IUpsellManager upsellMgr = SubsystemContainerSingleton<GameSystems>.Get<IUpsellManager>();
        Upsell activeUpsell = upsellMgr.GetActiveUpsell();
        if (activeUpsell != null && activeUpsell.m_IsStarted == true)
        {
            m_UpsellButton.SetActive(true);
        }
        else
        {
            m_UpsellButton.SetActive(false);
        }
    }
}

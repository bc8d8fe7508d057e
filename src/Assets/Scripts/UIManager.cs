/*
 * Routes the map screen's UI commands and controls the one popup this component owns directly,
 * plus the chain of popups shown before a level starts. On enable it publishes itself through the
 * static Get field, subscribes to UI events and adds debug menu actions. String commands from
 * UIMessageEvent reach ProcessMessage, which dispatches to popup, state-change and quest helpers.
 * Popups built with ShowPopup or ShowPopupCanvas are held in m_CurPopupInstance and closed by
 * DestroyPopup. Each frame with no modal dialog open, LaunchPopup shows an app update popup or
 * lets the pending GoLevelProcess from GoLevel choose the next pre-level popup; the process clears
 * itself through KillMe once it has finished.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using leash.core;
using leash.core.facebook;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.time;
using leash.game;
using leash.game.analytics;
using leash.game.localization;
using leash.game.progress;
using leash.game.puzzleflow;
using leash.game.state;
using leash.game.ui;
using leash.game.xmlfiles;

public class UIManager : leash.core.behaviour.BaseBehaviour
{
	public UIManager() : base( LogGroups.UI, "UIManager" )
	{
	}

	#region editor data
	public UnityEngine.GameObject m_LocalFriendsReminder;
	public UnityEngine.GameObject m_TreasureChest;
	public UnityEngine.GameObject m_OrangeThroneTreasureChest;
	public UnityEngine.GameObject m_UpcomingSign;
	public UnityEngine.GameObject m_AppUpdatePopup;
	public UnityEngine.GameObject m_PreGameUnityUi;
	public UnityEngine.GameObject m_UnityMapHUD;
	public UnityEngine.GameObject m_mapFriendProfilePrefab,m_mapUserProfilePrefab; //these two items are for the map view user and friends profiles on avatar click. 
	public UnityEngine.GameObject m_FetchFtueDialog; //this is the prefab to load the popup with the map ftue skip option.

	#endregion //editor data

	#region properties
	/// <summary>
	/// Set in OnEnable and cleared in OnDisable, so it is null while no instance is enabled; a
	/// second enabled instance overwrites it.
	/// </summary>
	public static UIManager Get;
	/// <summary>
	/// Reads the static m_ShowMapVersion, which only the debug menu toggle changes, so every
	/// instance reports the same value.
	/// </summary>
	public bool ShowMapVersion { get { return m_ShowMapVersion; } }
	#endregion //properties

	#region methods
	void OnEnable()
	{
		Get = this;

		// The bank keeps all three listeners together so OnDisable can unsubscribe them in one
		// RemoveAll call; each enable builds a new bank.
		m_EventBank = new ZEventBank( new ZEventBank.ListenerSet[] {
			ZEventBank.Listener<UIMessageEvent>     ( new ZEventSystem.EventDelegate<UIMessageEvent>     ( OnUIMessageEvent )),
			ZEventBank.Listener<ClosePopupEvent>    ( new ZEventSystem.EventDelegate<ClosePopupEvent>    ( OnClosePopupEvent )),
			ZEventBank.Listener<UITimelockUnlockPurchasedEvent>    ( new ZEventSystem.EventDelegate<UITimelockUnlockPurchasedEvent>    ( OnUITimelockUnlockPurchasedEvent ))
		});

		DebugMenu.AddAction("Map/Map Toggle Show Version", OnDebugMapToggleShowVersion);
		DebugMenu.AddAction("Map/TestIncentivizedFacebookLoginPopup", OnDebugIncentivizedFacebookLoginPopup);
		DebugMenu.AddAction("Map/Test App Update Popup", OnDebugTestAppUpdatePopup);
		DebugMapRewards.SetupDebugMenu();

		DebugMenu.AddAction("Notifications/TestNotificationsReminderPopup", OnDebugNotificationsReminderPopup);
		// The chosen value is later cast straight to NotificationReason by
		// OnDebugNotificationsReminderPopup.
		DebugMenu.AddInt("Notifications/Type", 0, 0, Enum.GetNames(typeof(UINotificationReminder.NotificationReason)).Length, null, false);
		DebugMenu.AddAction("Notifications/Disable Notifications", OnDebugDisableNotifications);

		// Cached here because Update reads it every frame.
		m_GameSystemDialog = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.ui.IUIGlobal>();
	}

	void OnDisable()
	{
		Get = null;
		m_EventBank.RemoveAll();
		// Closes any owned popup at once, without animation and without raising
		// RequestShowForPopupDestroy; with no popup it only logs a warning.
		DestroyPopup(false, false);
	}

	public void Update()
	{
		// A popup shown through ShowPopup is registered as the modal dialog, so no further popup
		// is launched until it closes.
		if(m_GameSystemDialog.isModalDialogActive() == false)
		{
			LaunchPopup();
		}
	}

	public bool ShowPopupCanvas(UnityEngine.GameObject prefab, bool bForceDelay = false, string sOverrideBackButton = "", bool bHideForPopupCreate = true)
	{
		// An open popup is destroyed without animation first, so this component never owns more
		// than one popup.
		if(m_CurPopupInstance != null)
		{
			Log.Warning("ShowPopupCanvas", "Overlapping popups: {0} -> {1}", m_CurPopupInstance.name, (prefab == null) ? "null" : prefab.name);
			DestroyPopup(false, true);
		}

		// Unlike ShowPopup, the prefab is built by UIPrefabber and registered as modal afterwards,
		// rather than built by showModalDialog.
		m_CurPopupInstance = UIPrefabber.Build(prefab);

		IUIGlobal uiGlobal = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IUIGlobal>();
		uiGlobal.setModalDialog(m_CurPopupInstance);

		if(m_CurPopupInstance == null)
		{
			Log.Error("ShowPopupCanvas", "Prefab failed to build: {0}", (prefab == null) ? "null" : prefab.name);
			return false;
		}
		uiGlobal.pushPopup(m_CurPopupInstance, bForceDelay);
		// The back button stays disabled for 0.3 seconds after the popup appears.
		uiGlobal.disableBackbutton(0.3f);
		// A stored override makes CancelBackButton run this command instead of the default back
		// handling.
		if(string.IsNullOrEmpty(sOverrideBackButton) == false)
		{
			OverrideBackButton(sOverrideBackButton);
		}

		// Pairs with RequestShowForPopupDestroy, which DestroyPopup raises when its second flag is
		// true.
		if(bHideForPopupCreate)
		{
			ZEventSystem.Raise(new RequestHideForPopupCreate());
		}

		return true;
	}

	/// <summary>
	/// Goes through the UIPopupManager queue and is not stored in m_CurPopupInstance, so
	/// DestroyPopup does not close it.
	/// </summary>
	public void ShowHeartsPopup()
	{
		Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.NoMoreLivesPopup);
	}

	public void ShowFetchFTUEPopup(string titleKey, string instructionKey)
	{
		// Replaces an owned popup using an animated close that raises no show event.
		if(m_CurPopupInstance != null)
		{
			HideFetchFTUEPopup();
		}

		m_CurPopupInstance = UIPrefabber.Build(m_FetchFtueDialog);

		IUIGlobal uiGlobal = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IUIGlobal>();
		uiGlobal.setModalDialog(m_CurPopupInstance);
		uiGlobal.pushPopup(m_CurPopupInstance, false);

		// Title and instruction keys are applied only when the prefab has a UISimpleDialog.
		UISimpleDialog dialog = m_CurPopupInstance.GetComponent<UISimpleDialog>();
		if(dialog != null)
		{
			dialog.Init(titleKey, instructionKey);
		}
	}

	public void HideFetchFTUEPopup()
	{
		DestroyPopup(true, false);
	}

	/// <summary>
	/// Returns true whenever the checks pass or are overridden, even if no reason is found and no
	/// prompt appears.
	/// </summary>
	public bool ShowPushNotificationPrompt(UINotificationReminder.NotificationReason eReason = UINotificationReminder.NotificationReason.NoNotification,
											bool bOverrideChecks = false,
											bool highPriority = false,
											Action onEnableDelegate = null)
	{
		if(bOverrideChecks || (!UINotificationReminder.HasEnabledNotifications() && UINotificationReminder.CanShowAskNotificationsPrompt()))
		{
			IPlayerLives pl = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IPlayerLives>();
			// A missing reason is inferred in order: being out of lives wins, then the push
			// milestone. The milestone flag is reset only when it is used, so with NoNotification
			// and outOfLives true the reason becomes OutOfLives and the flag stays set.
			if(eReason == UINotificationReminder.NotificationReason.NoNotification && pl.outOfLives)
			{
				eReason = UINotificationReminder.NotificationReason.OutOfLives;
			}
			if(eReason == UINotificationReminder.NotificationReason.NoNotification && SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>().HasReachedPushMilestone)
			{
				eReason = UINotificationReminder.NotificationReason.PassedNLevels;
				SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>().HasReachedPushMilestone = false;
			}
			
			if(eReason != UINotificationReminder.NotificationReason.NoNotification)
			{
				// Prompt date and count are stored and saved before the popup is built.
				ZUserKeys.SetDate("LastEnableNotificationPromptDate", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK");
				int iEnablePromptCount = ZUserKeys.GetInt("EnableNotificationPromptCount", 0);
				ZUserKeys.SetInt("EnableNotificationPromptCount", ++iEnablePromptCount);
				ZUserKeys.Save();

				GameObject popup = null;

				// A high-priority popup is created directly; otherwise it waits in the
				// UIPopupManager queue.
				if (highPriority)
				{
					popup = Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.SmallTwoButtonDialog);
				}
				else
				{
					popup = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.SmallTwoButtonDialog);
				}
				var scripting = popup.GetComponent<ScreenDialog>();
				var title = PetsLocalization.Get("strings", "#PromptNotifyTitle");
				var body = UINotificationReminder.GetReason(eReason);

				// "No" only logs analytics. "Yes" registers for push notifications, calls the
				// optional callback, then logs.
				var ButtonNo = new ScreenDialog.ButtonOption
					{
						m_ButtonOption = "#PromptNotify_No", 
						m_Action = delegate()
						{
							AnalyticsService.LogEvent_PNPrompt("No");
						}
					};


				var ButtonYes = new ScreenDialog.ButtonOption
					{
						m_ButtonOption = "#PromptNotify_Yes", 
						m_Action = delegate()
						{
							ZPushNotifications.Register();
							if(onEnableDelegate != null)
							{
								onEnableDelegate();
							}

							AnalyticsService.LogEvent_PNPrompt("Yes");
						}
					};

				scripting.Init(title, body, ButtonNo, ButtonYes);
			}
			return true;
		}
		return false;
	}
	#endregion //methods

	#region members
	private ZEventBank m_EventBank;
	/// <summary>
	/// Set by GoLevel when the process is valid and cleared by the process's KillMe; null means no
	/// level flow is pending.
	/// </summary>
	public GoLevelProcess goLevelProcess { get; private set; }
	
	#endregion //members

	#region event responses
	void OnUIMessageEvent(UIMessageEvent e)
	{
		// The button location is null when the event has no button; ProcessMessage's body reads
		// neither the int data nor the location.
		ProcessMessage( e.command  ,   e.intData,     ( e.buttonZ != null ? e.buttonZ.m_ButtonLocation  : null ) );
	}

	void facebookAppRequestCallback(bool bSucceded, int nInvited, string sResponse)
	{
		// Any sent invite closes the popup. Only a failed request raises the connection event, so
		// success with zero invites does nothing.
		if(nInvited > 0)
		{
			DestroyPopup();
		}
		else if(!bSucceded)
		{
			ZEventSystem.Raise(new ShowConnectionRequiredEvent());
		}
	}

	void OnUITimelockUnlockPurchasedEvent(UITimelockUnlockPurchasedEvent e)
	{
		// After the popup closes, the furthest unlocked level's map node is set to unlocked
		// without a transition.
		DestroyPopup();
		IPlayerProgress pp = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IPlayerProgress>();
		LevelRuntime currentLevel = pp.GetFurthestUnlockedLevel();
		SagaMap.Get.SetMapNodeState(currentLevel.OverallLevelIndex, MapNode.eState.unlocked, MapNode.eTransitionType.none);
	}

	void OnClosePopupEvent(ClosePopupEvent e)
	{
		// Only the popup this component owns is closed; events for other popups are ignored.
		if(m_CurPopupInstance != null && e.m_Popup == m_CurPopupInstance)
		{
			DestroyPopup();
		}
	}

	void OnDebugMapToggleShowVersion(int dummy)
	{
		// The flag is static, so the toggle affects all instances; the update event notifies
		// listeners.
		m_ShowMapVersion = !m_ShowMapVersion;
		ZEventSystem.Raise(new UIConnectorUpdateEvent());
	}

	void OnDebugIncentivizedFacebookLoginPopup(int dummy)
	{
		Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.FacebookIncentive);
	}

	void OnDebugTestAppUpdatePopup(int dummy)
	{
		ShowPopup(m_AppUpdatePopup, false);
	}

	void OnDebugNotificationsReminderPopup(int dummy)
	{
		int id = DebugMenu.GetInt("Notifications/Type");
		UINotificationReminder.NotificationReason reason = (UINotificationReminder.NotificationReason) id;
		// Passing true skips the enabled and can-show checks, so the prompt appears for any
		// non-empty reason.
		ShowPushNotificationPrompt(reason, true);
	}

	void OnDebugDisableNotifications(int dummy)
	{
		ZPushNotifications.UnRegister();
	}
	
	private void LaunchPopup()
	{
		// In non-normal simulations the app update check is skipped and only the level flow runs.
		if(TestSetup.IsSimulating && TestSetup.SimSetup.m_SimulationType != TestSetup.SimulationType.NormalPlaythrough)
		{
			if(goLevelProcess != null)
			{
				goLevelProcess.Popups();
			}
		}
		else
		{
			// The app update popup takes priority. Once shown, the level flow waits for a later
			// frame; if it fails to show, control falls through to the level flow.
			if(zFriendFlixUser.instance.CheckShowAppUpdate())
			{ 
				if (ShowPopup(m_AppUpdatePopup, false))
				{
					zFriendFlixUser.instance.OnAppUpdateShown();
					return;
				}
			}
			
			if(goLevelProcess != null)
			{
				goLevelProcess.Popups();
			}
		}
	}
	#endregion //event responses

	#region implementation
	static bool m_ShowMapVersion;

	/// <summary>
	/// The single popup owned here, set by ShowPopup, ShowPopupCanvas and ShowFetchFTUEPopup and
	/// cleared only by DestroyPopup.
	/// </summary>
	GameObject m_CurPopupInstance = null;
	GameObject m_HeartsPopupInstance = null;

	static bool s_QuestWaitAdShown = false;

	GameObject m_settingsGO;
	IUIGlobal m_GameSystemDialog;

	void ProcessMessage(string m, int nData = 0, string sButtonLocation = "")
	{
		IUIGlobal uiGlobal = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IUIGlobal>();
		// Unmatched command strings do nothing.
		switch(m)
		{
			case "FriendPhotoSettings":
			{
				ZEventSystem.Raise(new leash.game.state.GameRequestStateEvent(eStates.FacebookFriends, eStates.map));
				DestroyPopup();
			}
			break;

			case "cancel_notifications_reminder":
			{
				CloseNotificationsReminderPopup(false);
			}
			break;
			
			case "accept_notifications_reminder":
			{
				CloseNotificationsReminderPopup(true);	
			}
			break;

			case "showiepromo":
			{
				if(uiGlobal != null && uiGlobal.GetHudIsClickable())
				{
					ShowIEPromoPopup();
				}
			}
			break;

			case "invitefriends_new":
			{
				ShowInviteFriendsPopup(UIInviteFriends.MessageType.Invite);
			}
			break;

			// Both commands share CancelBackButton, which only gives "backbutton" the override and
			// state-change handling.
			case "cancel":
			case "backbutton":
			{
				CancelBackButton(m);
			}
			break;

			case "cancelsendgifts":
			case "cancelpurchaseconfirmpopup":
			{
				DestroyPopup();
			}
			break;

			case "play":
			{
				// During the FTUE the state change is skipped, but the viral gate ad flag below is
				// still set.
				bool bAdWait = uiGlobal.isInFTUE();
				if(!bAdWait)
				{
					uiGlobal.destroyModalsAndPopups();

					ZEventSystem.Raise(new leash.game.state.GameRequestStateEvent(eStates.puzzle, eStates.map));
				}
				if(goLevelProcess != null && goLevelProcess.bViralGate)
				{
					ZUserKeys.SetBool("ShouldPlayVideoAdForChallenge", true);
				}
			}
			break;

			case "tryQuest":
			{
				TryQuest(); 
			}
			break;

			case "heartsclicked":
			{
				if (uiGlobal.GetHudIsClickable())
				{
					ShowHeartsPopup();
				}
			}
			break;

			case "ask friends for life":
			{
				AnalyticsService.LogEvent_UI_Interaction ( "In-Game Menu" , "ask friends for life" , string.Empty );
				if (UIInviteFriends.IsNewInviteSystemEnabled() && UIInviteFriends.AnyFriendsAvailableForRequest())
				{
					ShowInviteFriendsPopup(UIInviteFriends.MessageType.RequestLife);
				}
			}
			break;

			case "collectdailycoinbonus":
			{
				StartCoroutine(crCollectDailyCoinBonusPresentation());
			}
			break;

			case "showcoinstore":
			{
			}
			break;

			case "turnoffadspopup_yes":
			{
				DestroyPopup();
				ZEventSystem.Raise(new ShowCoinStoreEvent());
			}
			break;

			case "appupdatepopup_confirm":
			{
				zFriendFlixUser.instance.OnAppUpdateConfirmed();
			}
			break;

			case "appupdatepopup_later":
			{
				zFriendFlixUser.instance.OnAppUpdateDeclined();
				// The back override is cleared before closing so it cannot run against a later
				// popup.
				OverrideBackButton(string.Empty);
				DestroyPopup();
			}
			break;

			case "cancel cross promotion app popup":
			{
				DestroyPopup();
			}
			break;

			case "launch cross promotion app":
			{
				// The guard avoids DestroyPopup's warning when nothing is open.
				if (m_CurPopupInstance != null)
				{
					DestroyPopup();
				}
			}
			break;
			
			case "skip map local friend ftue":
			{
				if(goLevelProcess != null)
				{
					goLevelProcess.ClearShowingLocalFriendFTUE();
				}
			}
			break;
		}
	}

	/// <summary>
	/// Builds the prefab through showModalDialog, which also makes it the modal dialog; on failure
	/// it returns false before anything is pushed.
	/// </summary>
	private bool ShowPopup(UnityEngine.GameObject prefab, bool bForceDelay = false, string sOverrideBackButton = "", bool bHideForPopupCreate = true)
	{
		if(m_CurPopupInstance != null)
		{
			Log.Warning("ShowPopup", "Overlapping popups: {0} -> {1}", m_CurPopupInstance.name, (prefab == null) ? "null" : prefab.name);
			DestroyPopup(false, true);
		}

		IUIGlobal uiGlobal = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IUIGlobal>();
		m_CurPopupInstance = uiGlobal.showModalDialog(prefab);
		if(m_CurPopupInstance == null)
		{
			Log.Error("ShowPopup", "Prefab failed to build: {0}", (prefab == null) ? "null" : prefab.name);
			return false;
		}
		uiGlobal.pushPopup(m_CurPopupInstance, bForceDelay);
		uiGlobal.disableBackbutton(0.3f);
		if(string.IsNullOrEmpty(sOverrideBackButton) == false)
		{
			OverrideBackButton(sOverrideBackButton);
		}

		if(bHideForPopupCreate)
		{
			ZEventSystem.Raise(new RequestHideForPopupCreate());
		}

		return true;
	}

	private void DestroyPopup(bool bPlayAnim = true, bool bShowForPopupCreate = true)
	{
		// Does nothing but warn when no popup is owned.
		if(m_CurPopupInstance == null)
		{
			Log.Warning("DestroyPopup", "No Popup Instance!");
			return;
		}
		IUIGlobal uiGlobal = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IUIGlobal>();
		// Only the top popup can be removed. Otherwise the reference is kept, so a later call can
		// try again.
		if(m_CurPopupInstance != uiGlobal.topPopup())
		{
			Log.Warning("destroyPopup", "Cannot remove popup {0} because it is not on top", m_CurPopupInstance.name);
			return;
		}

		// The modal registration is removed before the popup is popped from the stack.
		uiGlobal.removeModalDialog(m_CurPopupInstance, false);
		uiGlobal.popPopup(bPlayAnim, true);

		// Without animation the object is destroyed here; with animation this method never
		// destroys it itself.
		if(!bPlayAnim)
		{
			ZDestroy.Destroy(m_CurPopupInstance, 0f, ZDestroy.Flags.Default);
		}

		m_CurPopupInstance = null;

		if(bShowForPopupCreate)
		{
			ZEventSystem.Raise(new RequestShowForPopupDestroy());
		}
	}

	private bool ShowNotificationsReminderPopup(UnityEngine.GameObject prefab)
	{
		// The back button is routed to "cancel_notifications_reminder", so pressing back declines
		// the reminder.
		return ShowPopup(prefab, false, "cancel_notifications_reminder");
	}

	private void CloseNotificationsReminderPopup(bool bAccepted)
	{
		if(m_CurPopupInstance != null)
		{
			// The override is cleared first, then the component learns whether the user accepted,
			// then the popup closes.
			OverrideBackButton(string.Empty);
			UINotificationReminder pa = m_CurPopupInstance.GetComponent<UINotificationReminder>();
			if(pa != null)
			{
				pa.OnClose(bAccepted);
			}
			DestroyPopup();
		}
	}

	private void ShowIEPromoPopup()
	{
		// Offline, nothing is shown.
		bool bNeedConnection = (Application.internetReachability == NetworkReachability.NotReachable);
		if(!bNeedConnection)
		{
			bool bTutorialLooksLikeCrap = false;
			IPlayerProgress pp = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IPlayerProgress>();
			if(pp != null)
			{
				// True while the furthest unlocked level is still an introductory one; for
				// example, with an introductory count of 10 and furthest index 4, the default
				// billboard is shown.
				bTutorialLooksLikeCrap = (pp.GetFurthestUnlockedLevel().OverallLevelIndex < PlayerProgress.GetIntroductoryLevelCount());
			}

			if(!bTutorialLooksLikeCrap && Upsight.isContentReadyForBillboardWithScope("ie_promo")) 
			{
				ZEventSystem.Raise(new DisplayBillboardEvent("ie_promo"));
				// Stores which promo the player saw.
				zCurrentUser.instance.setInt("LastSeenIEPromoID", Upsight.getManagedInt("ie_promo_id"));
			}
			else
			{
				ZEventSystem.Raise(new DisplayBillboardEvent("ie_promo_default"));
			}
		}
	}

	private void ShowInviteFriendsPopup(UIInviteFriends.MessageType eMessageType)
	{
		// A high-priority popup that is not stored in m_CurPopupInstance; Setup runs only when
		// both the popup and its UIInviteFriends child exist.
		GameObject popup = Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.AskForLives);
		
		if (popup != null)
		{
			UIInviteFriends anInvitePopup = popup.GetComponentInChildren<UIInviteFriends>();
			
			if (anInvitePopup != null)
			{
				anInvitePopup.Setup(eMessageType);
			}
		}
	}
	#endregion //implementation


	//send to next screen
	public void GoLevel(LevelRuntime level, bool bViralGate, bool bMovingFromMap = false)
	{
		// With gates switched off, a gated request creates no process at all.
		if(bViralGate && ChapterRuntime.GetViralGateBehavior() == ChapterRuntime.ViralGateBehavior.Off)
		{
			Log.Info("GoLevel", "Gates are off.");
			return;
		}

		Log.Info("GoLevel", "index: {0}", level.OverallLevelIndex.ToString());

		// The constructor already selects the level in the game manager, before validity is
		// checked.
		GoLevelProcess p = new GoLevelProcess(this, level, bViralGate, bMovingFromMap);
		if(p.isValid)
		{
			// An invalid process is discarded and any earlier process stays.
			goLevelProcess = p;
		}
		else
		{
			Log.Warning("GoLevel", "Invalid Level: " + level.OverallLevelIndex.ToString());
		}
	}

	private void OverrideBackButton(string sButtonZMessage)
	{
		// An empty string restores the default back-button handling.
		m_BackButtonOverride = sButtonZMessage;
	}

	private string m_BackButtonOverride = string.Empty;

	public void CancelBackButton(string m)
	{
		// Defaults to true, so "cancel" simply closes the top owned popup.
		bool bPopup = true;
		IUIGlobal uiGlobal = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IUIGlobal>();
		if(m == "backbutton")
		{			
			// An override runs its stored command and skips the close below.
			if(m_BackButtonOverride.Length > 0)
			{
				ProcessMessage(m_BackButtonOverride);
				bPopup = false;
			}
			else
			{
				// Toggle groups handle back first. Otherwise, with no modal open, OrangeThroneMap
				// returns to the map and any other state goes to the title.
				bool bToggleGroupHandled = ToggleGroups.Backbutton();
				if(bToggleGroupHandled == false && uiGlobal.isModalDialogActive() == false)
				{
					IGameManager gm = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IGameManager>();
					if(gm.gameState == eStates.OrangeThroneMap)
					{
						ZEventSystem.Raise(new GameRequestStateEvent(eStates.map, eStates.map));
					}
					else
					{
						ZEventSystem.Raise(new GameRequestStateEvent(eStates.title, eStates.map));
					}
				}
				// Closes only when exactly one popup is active.
				bPopup = (uiGlobal.getActivePopupCount() == 1);
			}
		}
		// Nothing is closed during the FTUE.
		if(bPopup && !uiGlobal.isInFTUE())
		{
            DestroyPopup(true, true);
        }
	}
    
	public void TryQuest(int nChallenge = -1)
	{
		// Clears the ad flag that the "play" command may have set.
		ZUserKeys.SetBool("ShouldPlayVideoAdForChallenge", false);
		
		IGameManager gm = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IGameManager>();
		IPlayerLives pl = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IPlayerLives>();
		// Out of lives: close at once and restart the flow on the selected level with no gate, so
		// Popups shows the hearts popup unless it is an OrangeThrone event level.
		if(pl.outOfLives)
		{
			DestroyPopup(false);
			GoLevel(gm.SelectedLevelRuntime, false, true);
		}
		else
		{
			DestroyPopup(true, false);

			ChapterRuntime pChapter = gm.SelectedLevelRuntime.ContainingChapter;
			// -1 picks the next uncompleted challenge, using the completed count as the index: 2
			// completed gives ChallengeLevels[2]. An explicit index is 1-based, so 3 also gives
			// ChallengeLevels[2].
			if(nChallenge == -1)
			{
				int nChallengeIndex = pChapter.GetCompletedChallengeLevelsCount();

				gm.SetSelected(pChapter.ChallengeLevels[nChallengeIndex]);
			}
			else
			{
				//array is 0 based, so subtract one
				gm.SetSelected(pChapter.ChallengeLevels[nChallenge-1]);
			}

			// The pre-round popup opens at high priority for the newly selected challenge.
			Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.PreRoundPopup);
		}
	}

	private IEnumerator crCollectDailyCoinBonusPresentation()
	{
	    bool bSuccess = true;
        SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX("RewardCollect");

		zFriendFlixUser.CAsyncOperationResult oResult = new zFriendFlixUser.CAsyncOperationResult();

		// Waits until the async grant of one coin reports its result.
		yield return StartCoroutine(zFriendFlixUser.tryAddCoinsAsync(oResult, "DailyBonus", 1, true, 0f)); //add a coin
	
		if (oResult.Success)
		{
    		// Waits one frame, then stores the collection date locally and on the server and
    		// saves.
    		yield return null;

            // After giving the quick reinforcement, save. Don't want to lose it. 
    		zCurrentUser.instance.setDate("LastCollectDailyCoinBonusDate", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK", UserDataStore.LocalAndServer); 
    		zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Collected Coin Daily Bonus");
		}

        bSuccess = oResult.Success;
		// The popup closes and the override clears whether or not the grant worked; only failure
		// raises the connection event.
		DestroyPopup(); //close the popup and let's get on with the show
		OverrideBackButton(string.Empty);

		if(bSuccess == false)
		{
			ZEventSystem.Raise(new ShowConnectionRequiredEvent());
		}
	}

	/// <summary>
	/// Holds one pending level start and decides, one call at a time, which pre-level popup to
	/// show.
	/// </summary>
	public class GoLevelProcess
	{
		public GoLevelProcess(UIManager creator, LevelRuntime level, bool bViralGate, bool bMovingFromMap)
		{
			IGameManager gm = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IGameManager>();

			levelIndex = level.OverallLevelIndex;
			m_Level = level;
			this.bViralGate = bViralGate;
			this.bMovingFromMap = bMovingFromMap;

			m_parent = creator;
			gm.SetSelected(m_Level);
		}

		/// <summary>
		/// Clears the parent's reference, ending the flow; LaunchPopup then stops calling Popups.
		/// </summary>
		private void KillMe()
		{
			m_parent.goLevelProcess = null;
		}

		/// <summary>
		/// Starts as the requested level's index and may be replaced by a queued puzzle's index in
		/// Popups.
		/// </summary>
		public int levelIndex { get; private set; }

		public LevelRuntime m_Level;
		public bool isValid
		{
			get { return(m_Level != null); }
		}

		public bool bViralGate { get; private set; }
		public bool bMovingFromMap { get; private set; }

		public bool ClearShowingLocalFriendFTUE()
		{
			// Returns true only when a button existed and was dismissed.
			if(m_LocalFriendFtueButton != null)
			{
				ZEventSystem.Raise(new DismissFTUE());

				LocalFriendFTUEDone();
				return true;
			}
			return false;
		}

		public bool ClearShowingIncentivizedLocalFriend()
		{
			// Read-and-clear: returns the flag once, then resets it.
			bool ret = m_bShowingLocalFriendIncentive;
			m_bShowingLocalFriendIncentive = false;
			return ret;
		}


		private UIManager m_parent;

		private void LocalFriendFTUEDone()
		{
			ZDestroy.Destroy(m_LocalFriendFtueButton, 0.01f, ZDestroy.Flags.Default);
			m_LocalFriendFtueButton = null;
		}

		bool m_bPromptedForReview = false;
		bool m_bShowingLocalFriendIncentive = false;

		GameObject m_LocalFriendFtueButton = null;

		/// <summary>
		/// Frequency gate stored per key: the next level comes from user keys, defaulting to the
		/// config "Index" value. When the level is reached it moves forward by the "Frequency"
		/// value. With defaults 15 and 10, index 14 passes (15 &gt;= 15) and stores 24, so the next
		/// pass is at index 23.
		/// </summary>
		private bool IFS(string sKey, int nDefaultFirstLevel, int nDefaultFrequency)
		{
			string sNextKeyName = sKey + "Next";
			int next = ZUserKeys.GetInt(sNextKeyName, Config.getValue<int>(sKey + "Index", nDefaultFirstLevel));
			if(levelIndex + 1 >= next)
			{
				ZUserKeys.SetInt(sNextKeyName, levelIndex + Config.getValue<int>(sKey + "Frequency", nDefaultFrequency));

				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks run in a fixed order and return true when one acts. Paths that end the flow call
		/// KillMe; the others leave it to run again on a later frame.
		/// </summary>
		public bool Popups()
		{
			IPlayerLives pl = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IPlayerLives>();
			IGameManager gm = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IGameManager>();

			// Running out of lives takes precedence unless the selected level is an OrangeThrone
			// event level.
			if (pl.outOfLives && !(gm.SelectedLevelRuntime.IsOrangeThroneEventLevel))
			{
				m_parent.ShowHeartsPopup();

				KillMe();
				return true;
			}

			// The reminder needs a level without progress, lives not maxed, a prefab, fewer
			// friends than MaxLocalFriends (default 5) and a passing IFS gate. IFS advances its
			// counter before ShowPopup runs. This path skips KillMe, so after the popup closes the
			// flow continues and the gate then fails.
			if(!gm.SelectedLevelRuntime.HasProgress && !pl.maxed)
			{
				if((m_parent.m_LocalFriendsReminder != null) && SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IFacebookManager>().GetFriendCount() < Config.getValue<int>("MaxLocalFriends", 5)
					&& IFS("LocalFriendReminder", 15, 10) && m_parent.ShowPopup(m_parent.m_LocalFriendsReminder))
				{
					//Track we're showing incentivized local friend
					m_bShowingLocalFriendIncentive = true;
					//Track that we've shown the incentivized reminder
					Analytics.Offer("LocalFriendIncentive", AMOfferAction.Presented);	
					return true;
				}
			}

			// A popped gated puzzle goes straight to TryQuest with its quest index; otherwise its
			// level index replaces the current one and the gate is cleared.
			QueuedPuzzle p = SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IPuzzleFlowManager>().PopQueuedPuzzle();
			if(p != null)
			{
				int i  = p.nLevelIndex;
				bool b = p.bViralGate;
				int nQuestIndex = p.nQuestIndex;

				if(b)
				{
					m_parent.TryQuest(nQuestIndex);
					KillMe();
					return true;
				}
				else
				{
					levelIndex = i;
					bViralGate = b;
				}				
			}


			if(bViralGate)
			{
				// The viral popup receives the level index. If it cannot be created, the flow
				// falls through to the pre-round popup.
				GameObject popup = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.ViralPopup);
				if(popup != null)
				{
					ViralGatePopup viralPopup = popup.GetComponent<ViralGatePopup>();
					if(viralPopup != null)
					{
						viralPopup.Setup(levelIndex);
					}
					KillMe();
					return true;
				}
			}

			// The OrangeThrone intro appears once per user and is marked seen only if the dialog
			// was created; the pre-round popup is still queued afterwards.
			if(gm.SelectedLevelRuntime.IsOrangeThroneEventLevel && gm.SelectedLevelRuntime.IsFirstLevelInChapter && !ZUserKeys.GetBool("HasSeenNewOrangeThroneEventPopup", false))
			{
				UIOrangeThronePreround preround = UIOrangeThronePreround.ShowOrangeThroneDialog(UIOrangeThronePreround.OrangeThronePreroundMode.PreFirstRound);
				if(preround != null)
				{
					ZUserKeys.SetBool("HasSeenNewOrangeThroneEventPopup", true);
				}
			}

			// If the pre-round popup cannot be created the process stays, so LaunchPopup retries
			// on a later frame.
			GameObject preroundPopup = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.PreRoundPopup);
			if(preroundPopup != null)
			{
				KillMe();
				return true;
			}

			return false;
		}
	}
}

/*
 * Defines the title-screen events and the Title component that drives the title screen. On enable
 * it listens for UI messages and login events. On start it raises events that add the login prefab
 * to the loading screen and announce the title screen, then either confirms a stored age or queues
 * the COPPA dialog. Pressing play waits until no dialog is queued or showing, then requests the
 * map state and logs start-up analytics. Destroying the component removes any splash it made and
 * raises LeavingTitleScreenEvent.
 */
using UnityEngine;
using System;
using leash.core.subsystems;
using leash.core.localization.ui;
using leash.core.native;
using leash.game.ui;
using leash.game.logic;
using leash.game.state;
using leash.game.logic.facebook;
using leash.game.localization;
using leash.game;
using leash.game.logic.zcommand;

public class EnterTitleScreen : ZGameEvent
{
}

public class LeavingTitleScreenEvent : ZGameEvent
{
}

/// <summary>
/// Carries a prefab for listeners to add to the loading screen; Title uses it for the login UI.
/// </summary>
public class AddToLoadingScreenEvent : ZGameEvent
{
	public AddToLoadingScreenEvent(GameObject prefab)
	{
		PrefabToAdd = prefab;
	}
	
	public GameObject PrefabToAdd { get; private set; }
}

public class TitleToPhotoBoothEvent : ZGameEvent
{
}

public class PhotoBoothToTitleEvent : ZGameEvent
{
}

[RequireComponent (typeof(StageSet))]
public class Title : MonoBehaviour 
{
	[System.Serializable]
	public class ui
	{
		public GameObject m_ReturnSplash;
		public GameObject m_LoginNew;
		public GameObject m_COPPAUI;
    }
    
    #region Public Members
	#endregion
	
	#region Editor Exposed Members
	[SerializeField] private Title.ui m_UI;
	#endregion
	
	#region Private Members
	private ZEventBank m_EventBank;
	private GameObject m_SpashInstance = null;
	
	#endregion

	#region MonoBehaviour Implementation
	private void Awake()
	{
		IUIGlobal subsystem = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		// A splash is built only when the UI subsystem exists and has no initial splash. It is
		// handed to that subsystem, so OnDestroy removes it explicitly.
		if( subsystem != null && !subsystem.HasInitialSplashScreen )
		{
			m_SpashInstance = (GameObject)GameObject.Instantiate(m_UI.m_ReturnSplash);
			subsystem.AddUI(m_SpashInstance.transform);
		}
	}
	
	void OnDestroy()
	{
		if(m_SpashInstance != null)
		{
			GameObject.Destroy(m_SpashInstance);
		}
		
		ZEventSystem.Raise<LeavingTitleScreenEvent>(new LeavingTitleScreenEvent());
	}
	
   	void OnEnable()
	{
      	// The listeners live in the bank from OnEnable to OnDisable, and OnEnable runs before
      	// Start, so they are in place when Start raises its events.
      	m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
         	ZEventBank.Listener<CParseOperationEvent>(OnParseEvent)
			);
	}

   	void OnDisable()
   	{
      	m_EventBank.RemoveAll();
   	}

   	void Start()
   	{
		CreateTitleUI();
		
		// Users with a stored age get COPPAAgeSetEvent at once instead of the dialog.
		if(zCurrentUser.instance.HasEnteredAge)
		{
			ZEventSystem.Raise(new COPPAAgeSetEvent());
		}
		else
		{
			CreateCOPPAUI();
		}

		AnalyticsService.LogEvent_GameLoadFunnel(Time.realtimeSinceStartup, "Load Complete");
   	}
	#endregion   

	#region UI Creation Functions
	
	void CreateTitleUI()
	{
		ZEventSystem.Raise<AddToLoadingScreenEvent>(new AddToLoadingScreenEvent(m_UI.m_LoginNew));
		ZEventSystem.Raise<EnterTitleScreen>(new EnterTitleScreen());
	}
	
	void CreateCOPPAUI()
	{
		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		uiGlobal.VisiblePopupManager.CreateAndQueuePopup(UIDialogType.Coppa);
	}
	
	#endregion
	
	#region Event Handlers
	private void OnUIMessageEvent(UIMessageEvent e)
	{
		// Commands other than back and play are ignored.
		switch(e.command)
		{
		case "backbutton": //android back button.
		{
			Native.MinimizeApp();
			break;
		}
		case "play":
		{
            PlayClicked(); 
   			break;
		}
		}
	}
	
	private void OnParseEvent( CParseOperationEvent e )
	{
		CParseWrapper.EOperation iOperation = e.Operation;
		switch ( iOperation )
		{
			case CParseWrapper.EOperation.Login :
				{
					if ( CParseWrapper.IsLoggedIn )
					{
						ParseEndLogin();
					}
					break;
				}
		}        
    }
	#endregion

	#region Login Stuff
	void gotoMap ()
	{
		// Low-memory devices request Sync as the loading stage and still pass map as the second
		// state.
		eStates loadingStage = eStates.map;		
		if(zApplication.isLowMemoryDevice)
		{
			loadingStage = eStates.Sync;
		}
		ZEventSystem.Raise(new GameRequestStateEvent(loadingStage, eStates.map));
	}

	void CommonEndLogin(bool bForcePhotoBooth)
	{
		gotoMap();
		AnalyticsService.LogEvent_GameStartWalletBalance();
		AnalyticsService.LogEvent_GameStartInventory();
		AnalyticsService.LogEvent_GameStartFriendsNum();
		AnalyticsService.LogCustomEvent_AppStart1();
		AnalyticsService.LogCustomEvent_AppStart2();
		AnalyticsService.LogCustomEvent_Facebook();
		ZEventSystem.Raise(new DisplayBillboardEvent("app_start"));
	}
	
	void FacebookEndLogin(bool bForcePhotoBooth = false)
	{
		CommonEndLogin(bForcePhotoBooth);
	}	

	void ParseEndLogin(bool bForcePhotoBooth = false)
	{
	}

	void PlayClicked()
	{	
		AnalyticsService.LogEvent_GameLoadFunnel(Time.realtimeSinceStartup, "Play Start");
		PromotionalRewardUtil.Check();
		// When any dialog is queued or showing, going on waits for dialog-closed events instead.
		if(!(SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().VisiblePopupManager.IsAnyDialogQueuedOrShowing()))
		{
			OnAllPreGameDialogsDone();
		}
		else
		{	
			ZEventSystem.AddListener<UIDialogClosedEvent>(OnDialogClosed);
		}	
	}
	
	private void OnDialogClosed(UIDialogClosedEvent e)
	{
		// Each close is ignored while dialogs remain. The listener is removed before continuing,
		// so the game starts only once.
		if(SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().VisiblePopupManager.IsAnyDialogQueuedOrShowing()) return;
		ZEventSystem.RemoveListener<UIDialogClosedEvent>(OnDialogClosed);
		OnAllPreGameDialogsDone();
	}
	
	private void OnAllPreGameDialogsDone()
	{
		FacebookEndLogin(false);
	}
	

	#endregion
	
}

/*
 * Defines the game-wide UI subsystem: a popup stack, modal dialogs built from prefabs, reward
 * doober animations, screen wipes with a loading bar, FTUE and HUD-click flags, and a debug menu.
 * Popups go through pushPopup, topPopup and popPopup. Modal dialogs come from showModalDialog or
 * showModalDialogCanvas and are released with removeModalDialog. Members returning IEnumerator are
 * meant to run as Unity coroutines, and SetGameManager hands the subsystem its IGameManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using leash.core.subsystems;
using com.ea.pets.model.proto;

namespace leash.game.ui
{

	using static SagaMap;

	public interface IUIGlobal : ISubsystem
	{
		bool					inWipe { get; }
		bool					HasInitialSplashScreen { get; }
		Canvas					HUDCanvas { get; }
		GiftDisplayRes			GiftResource { get; }

		PostRoundMapBehavior	PostRoundMapBehavior { get; set; }
		UIPopupManager			VisiblePopupManager { get; }
		int						MaxDoobers { get; }
		float					DelayBetweenDoobers{ get; }
		float					TotalCounterSpinTime { get; }

		/// <summary>
		/// Paired with topPopup and popPopup; popPopup's flags default to playing the outro and a
		/// sound, so pass false to dismiss quietly.
		/// </summary>
		void pushPopup( GameObject go, bool bForceDelay = false );
		GameObject topPopup();
		void popPopup( bool bAutoPlayOutro = true, bool bPlaySound = true );
		void				AddHideForPopup ( UIHideForPopup instance );
		void				RemoveHideForPopup ( UIHideForPopup instance );
		int					getActivePopupCount();
		void				setModalDialog ( GameObject dialoginstance );
		/// <summary>
		/// bDestroy defaults to false, so the instance is not destroyed unless the caller passes
		/// true.
		/// </summary>
		void				removeModalDialog ( GameObject dialogInstance, bool bDestroy = false );
		bool				isModalDialogActive ();
		GameObject			showModalDialogCanvas ( GameObject dialogPrefab );
		GameObject			showModalDialog ( GameObject dialogPrefab );
		UIDoober			CreateDoober( zFriendFlixUser.GiftTypes type, int quantity );

		void				destroyModalsAndPopups( bool bPlaySound = true );

		// debug
		void	ShowDebugMenu ();
		bool	IsDebugMenuOpen ();
		void	CloseDebugMenu ();

		// FTUE
		void	clearFTUEStatus ();

		// Animates stuff
		void	playIntro ( GameObject go );
		void	playOutro ( GameObject go , bool bDestroy, bool bRealTime = false, bool bPlaySound = true);

		void	forceInFTUE ( bool bInFTUE );
		
        void    SetPregamePowerupFTUE(bool isPregamePowerupFTUE);
        bool    IsPregamePowerupFTUE();


		// Back Button disable
		void	disableBackbutton( float fTime );
		
		// this is used to present UI prompts to the user to retry validating their IAP receipts
		bool ShowReceiptValidationFailedDialog( UIGlobal.ReceiptValidationTryAgainCallback oCallback );

		/// <summary>
		/// These return an IEnumerator, so a caller must step it, typically through StartCoroutine,
		/// for it to finish.
		/// </summary>
		IEnumerator				StartWipeWait();
		IEnumerator				crAnimateToTarget( AnimateToTargetEvent e );
		/// <summary>
		/// startTransform and endTransform default to null when the caller gives no endpoints.
		/// </summary>
		IEnumerator				ShowDooberCluster( zFriendFlixUser.GiftTypes type, int amount, Transform startTransform = null, Transform endTransform = null );
		
		// App update
		bool	IsAppUpdatePopupVisible ();
		void	HideAppUpdatePopup ();
		
		// in FTUE
		bool	isInFTUE();

		// Get / Set if the HUD is clickable
		bool	GetHudIsClickable();
		void	SetHudIsClickable( bool value );
		
		// Adds things to the debug menu
		void		AddDebugOptions();
		
		void		OnNetworkLostEvent( NetworkNotAvailableEvent e );
		void		OnFileSaveFailedEvent( FileSaveFailedEvent e );
		void		ShowLoadingBarOnWipe( LoadingBar.LoadingScreenCallback callback );
		void		DismissLoadingBar();
		void		PromptForRestart();

		void		AddUI( Transform t );

		void		SetGameManager(IGameManager game);
	}

	/// <summary>
	/// Dialog ids fall into ranges: popup-manager dialogs from 1, modal dialogs from 1000 and
	/// prefabs from 2000, with each later member one above the previous. For example CrossPromo is
	/// 3, PowerupConfirm 1001 and UpcomingPetPopup 2019, so inserting a member inside a group
	/// renumbers everything after it. No member has 0, so default(UIDialogType) matches no name.
	/// </summary>
	public enum UIDialogType
	{
		None = -1,

		// PopupManager related dialogs
		AppLoadError = 1,
		ConnectToFacebook,
		CrossPromo,
		CrossPromoDCN,
		DailyBonus,
		DownloadRequired,
		EASquared,
		IAPGiftBundleConfirm,
		InAppNewsGeneral,
		InAppNewsLevelsAvailable,
		InAppNewsGateTimerReady,
		InAppNewsLimitedEvents,
		InAppNewsRoadsideRewardAvailable,
		InterstitialAd,
		PushNoteEnable,
		RateApp,
		SalesPromotion,
		SendAskForEnergy,
		SendEnergy,
		SendInvites,
		Coppa,
		StarterPack,
		PurchaseConfirmation,

		// Modal dialogs
		PreRoundPopup = 1000,
		PowerupConfirm,
		OKPopup,
		FacebookIncentive,
		SmallTwoButtonDialog,
		PleaseRateDialog,
		PauseMenu,
		PauseQuitConfirm,
		PostGameFail,
		PostRoundPopup,
		CoinStore,
		ContextualCoinStore,
		ViralPopup,
		MessageCenter,
		ConfirmationDialog,
		NoMoreLivesPopup,
		CreditConfirm,
		HelpCenter,
		DisableUsageSharing,
		About,
		InfoAbout,
		HowToPlay,
		SlideOutSagaMenu,
		MapRewardPopup,
		ChaseDialog,
		ChaseCollectDialog,
		CharacterUnlock,
		AskForLives,
		OutOfMoves,
		UpsellDialog,
		OrangeThronePreround,

		// Prefabs
		DebugMenu = 2000,
		FTUEInstructions,
		NiceMove,
		BannerNotification,
		ScreenWipe,
		AnimateToTarget,
		UpdateRequired,
		ReceiptValidationFailed,
		CreditConfirm_deprecated,
		IAPGiftBundleConfirm_deprecated,
		PromptNoNetwork,
		PromptEnableCellular,
		FilesMissing,
		FileSaveFailed,
		DebugHUD,
		BonusMoves,
		LevelWin,
		LoadingBar,
		DownloadInProgress,
		UpcomingPetPopup,
	}
}

/*
 * Drives the quit-confirmation dialog. Start chooses between the "lost a life" and infinite-lives
 * messages, and swaps the heart for the event root on event levels. OnEnable registers a
 * popup-dismiss listener and shows a banner ad; OnDisable undoes both. SetupQuitConfirm sets the
 * title and can reveal the hard-level marker. DoQuit announces the quit and hands it to the
 * puzzle.
 */
using UnityEngine;

using leash.core.subsystems;
using leash.game;
using leash.game.progress;

public class UIQuitConfirmScreen : leash.game.ui.UILeashDialogWithPause
{
	private ZEventBank m_EventBank;
    
    public leash.core.localization.ui.TMPro_LocalizedLabel m_TitleLabel;
	public GameObject m_BackgroundDim;
	public GameObject m_HardLevelObject;
    public GameObject m_LostLifeText;
    public GameObject m_InfiniteLives;
    public GameObject m_HeartRoot;
    public GameObject m_OrangeThroneRoot;

    public override void Start()
	{
        // You lost a life!, except they're already infinite!
        IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
        bool isInfiniteLives = playerLives.HasPurchasedUnlimitedLives;
        UIGlobal.setActiveSafe(m_InfiniteLives, isInfiniteLives);
        UIGlobal.setActiveSafe(m_LostLifeText, !isInfiniteLives);

        // You lost a life, except if it's the boss level, since you never really would lose the boss level
        IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        LevelRuntime level = gameManager.SelectedLevelRuntime;
        if (level.IsOrangeThroneEventLevel)
        {
            UIGlobal.setActiveSafe(m_HeartRoot, false);
            UIGlobal.setActiveSafe(m_OrangeThroneRoot, true);
        }

        base.Start();
	}

	public void DoQuit() 
	{
        ZEventSystem.Raise( new UIMessageEvent( "quit confirm" ) );
        Puzzle.get.PuzzleQuit();
    }
    
    private void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIPopupAnimator.DismissEvent>( OnPopupAnimatorDismissEvent )
			);

		zAdManager.instance.ShowBannerAd( BannerAdLocation.GAME_QUIT_CONFIRMATION_DIALOG );
	}

	void OnPopupAnimatorDismissEvent( UIPopupAnimator.DismissEvent e )
	{
		// Dismiss events arrive for every popup, so only this dialog's own dismissal hides the
		// dim.
		if( e.m_pPopupAnimator.gameObject == gameObject )
		{
			if( m_BackgroundDim )
			{
				m_BackgroundDim.SetActive( false );
			}
		}
	}
	
	void OnDisable()
	{
		if(m_EventBank != null)
		{
			// Drops the listener added in OnEnable, so a hidden dialog no longer reacts to other
			// popups closing.
			m_EventBank.RemoveAll();
		}
		zAdManager.instance.HideBannerAd();
	}
	
	public void SetupQuitConfirm()
	{
        UIGlobal.setLabelTextSafe( m_TitleLabel, leash.game.localization.PetsLocalization.Get( "strings", "#Quit" ) );

        IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get< IGameManager >();
        LevelRuntime level = gameManager.SelectedLevelRuntime;
        // The hard-level marker is only switched on here and never switched off.
        if( level.Tuning.IsHardLevel && m_HardLevelObject != null )
        {
            m_HardLevelObject.SetActive( true );
        }
	}
}

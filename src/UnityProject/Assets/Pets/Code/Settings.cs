/*
 * Backs the in-game settings dialog. Enabling it logs a UI analytics event, and disabling it asks
 * for an interstitial ad to load. Start shows the network section only to users of age, and the
 * achievements button only to those who are also signed in to the platform.
 */
using Assets.Pets.Scripts;
using leash.core.subsystems;
using leash.game;
using leash.game.ui;
using UnityEngine;

public class Settings : MonoBehaviour
{
    public GameObject m_CheatButton;
	public GameObject m_AchievementButton;
	public GameObject m_NetworkRoot;

	private void OnEnable() 
	{
		AnalyticsService.LogEvent_UI_Interaction("In-Game Menu", "settings", string.Empty);
	}
	
	private void OnDisable() 
	{
		zAdManager.instance.LoadInterstitialAd( InterstitialAdLocation.GAME_SETTINGS_DIALOG );
	}
	
	private void Start()
	{
		UIGlobal.setActiveSafe( m_NetworkRoot, zCurrentUser.instance.IsOfAge );
        UIGlobal.setActiveSafe( m_AchievementButton, zCurrentUser.instance.IsOfAge && GameMetaPlatform.instance.IsAuthenticated() );
	}

	/// <summary>
	/// Method called from the Game Settings achievements button.
	/// This is used to handle showing the native achievement UI.
	/// </summary>
	public void AchievementsClicked()
	{
		// Without a tracker nothing happens. Otherwise the native UI opens and the enclosing
		// dialog, if there is one, is cancelled.
		if( AchievementTracker.Instance != null )
		{
			AchievementTracker.Instance.ShowNativeAchievementUI(0);
        	UILeashDialog dialog = this.gameObject.GetComponentInParent<UILeashDialog>();
			if( dialog != null )
			{
				dialog.CancelDialog();
			}
		}
	}

    /// <summary>
    /// For displaying the cheat menu
    /// </summary>
    public void OnShowDebugMenu()
    {
        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        if( uiGlobal != null )
        {
            uiGlobal.ShowDebugMenu();
        }
    }
}

/*
 * Level-start objective banner. On Start it plays a popup sound, shows the level's objective
 * sprite, plays the character intro voice and raises GoalsDisplayLoaded. It leaves after
 * m_TimeOnScreen seconds or an early click by firing the exit trigger, and destroys itself when
 * the animator reports that the objective text animation has ended. Without an Animator it is
 * destroyed at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Pets.Scripts;
using System.Collections;
using leash.game;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;
using leash.core.localization.ui;
using Tweener;

/// <summary>
/// Raised at the end of the banner's Start, once it is set up.
/// </summary>
public class GoalsDisplayLoaded : ZGameEvent{
	
}

public class UIObjectiveBanner : MonoBehaviour
{
	/// <summary>
	/// Fallback for the config value MinLevelToSkipGoalPopup.
	/// </summary>
	public int m_DefaultMinToSkip = 6;
	private bool bClicked = false;
	
	public Transform m_Objective;
	public Image m_IconAnchor;
	
	public string m_AnimateOut; // The name of the trigger.
	public float m_TimeOnScreen; // Time UI is onscreen.
	
	private ZEventBank m_EventBank;
	private Animator m_Animator;
	
	void Start()
    {
		// Start Timer method for the UIObjectiveBanner.
		StartCoroutine("ObjectiveAnimateCR");
		
		IGameManager gm = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
		SceneResourceInfo info = gm.SelectedLevelRuntime.SceneResources;
		if(info.m_ObjectiveSprite != null) {
			m_IconAnchor.sprite = info.m_ObjectiveSprite;
			m_IconAnchor.material = info.m_ObjectiveSpriteMaterial;
		}

        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlayLocalizedAudio("voe_[Character]_intro", Puzzle.get.GetCharacter().ToString());
		
		m_EventBank = new ZEventBank(	ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent)
		                              );
		m_Animator = gameObject.GetComponentInChildren<Animator>();
		
		ZEventSystem.Raise( new GoalsDisplayLoaded() );
	}
	
	public void ObjectiveClicked()
    {
	    // Only the first click counts; later clicks do nothing, even when the first one did not
	    // skip.
	    if (!bClicked)
        {
			bClicked = true;  
			
			IGameManager gm = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			
			
			if (gm.SelectedLevelRuntime != null)
			{ 
				int SkipLevel = Config.getValue<int>("MinLevelToSkipGoalPopup", m_DefaultMinToSkip);
				int curLevelSettingIndex = gm.SelectedLevelRuntime.OverallLevelIndex + 1;			
            	int maxLevelRangeIndex = playerProgress.GetFurthestUnlockedLevel().OverallLevelIndex + 1;

                // Both indices are 1-based. Example: SkipLevel 6 and a furthest unlocked index of
                // 4 give maxLevelRangeIndex 5, and 5+1 >= 6, so enough levels are done. Replaying
                // an earlier level, or the newest one when it introduces a character, then allows
                // the skip.
                bool playerCompletedEnoughLevels = ((maxLevelRangeIndex+1) >= SkipLevel);
                bool skiptoable = (curLevelSettingIndex != maxLevelRangeIndex || gm.SelectedLevelRuntime.Tuning.IsCharacterIntroducedInLevel);

                if (playerCompletedEnoughLevels && skiptoable)
                {
                    ObjectiveTimeOut();
                }
			}
        }		
	}
    public void ObjectiveTimeOut()
    {
        if (m_Animator != null)
        {
            m_Animator.SetTrigger(m_AnimateOut);
        }
        else
        {
            Destroy(gameObject);
        }
    }
	
	private IEnumerator ObjectiveAnimateCR()
    {
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_popup", SFXFlags.None);
	    yield return new WaitForSeconds(m_TimeOnScreen); 
	    
	    ObjectiveTimeOut();
	}

    private IEnumerator EarlyExitCR()
    {
        yield return new WaitForSeconds(0.25f);
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_panel_close", SFXFlags.None);
	}
	
	void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
	{
		// Only ObjectiveTextAnimationEnd is handled; other states are ignored.
		MecanimTracker.StateEvents StateEvent = e.m_StateEvent;
		
		switch(StateEvent)
		{
		case MecanimTracker.StateEvents.ObjectiveTextAnimationEnd:
			{
				CleanUpAndDestroy();
				break;
			}
		default:
			break;
		} 
	}
    private void CleanUpAndDestroy()
    {
		if(this.gameObject != null)
		{
			Destroy(this.gameObject);
		}
	}
	
	
	void OnDestroy()
	{ 
		// The null check covers destruction before Start ran; clearing the bank makes a repeat
		// call do nothing.
		if( m_EventBank != null)
		{
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}
	}   
};

/*
 * HUD counter for one objective type. Setup stores the type and shows the icon and remaining
 * count, and while enabled the object listens for ObjectiveUpdateHUDEvent. Events for other types
 * are ignored. A matching one fires the flare trigger when the shown number changes, then updates
 * the text, or at zero shows a checkmark and plays the completion sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using leash.core.localization;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.progress;
using Assets.Pets.Scripts;

public class UIObjectiveHUD : MonoBehaviour
{
	public GameObject m_CheckMark;
	
	public GameObject m_ObjectiveIcon;
	
	public TMPro_LocalizedLabel m_Text;
	Objective.Types             m_eType;
    
    public GameObject m_TutorialArrow;
    public Animator m_Animator; // There should only be one, automatically playing the correct one

    private Image m_pIconImage;
	
	private ZEventBank m_EventBank;
	
	void Awake()
    {
		// Cached in Awake so Setup can assign sprite and material; m_ObjectiveIcon must carry an
		// Image.
		m_pIconImage = m_ObjectiveIcon.GetComponent<Image>();
	}

	public void Setup( Objective pObjective )
	{
		m_eType = pObjective.ObjectiveType;
		m_pIconImage.sprite = pObjective.HUDSprite;
		m_pIconImage.material = pObjective.HUDMaterial;
		
		UIGlobal.setActiveSafe( m_CheckMark, false );
		UIGlobal.setActiveSafe( m_Text.gameObject, true );
		m_Text.text = String.Format( "{0}", pObjective.Remaining );
	}
	
	public void SetupWaveObjective(int waves)
	{
		// Zero waves shows the checkmark without the sound that UpdateUI plays.
		if (waves == 0)
		{
			UIGlobal.setActiveSafe( m_CheckMark, true );
			UIGlobal.setActiveSafe( m_Text.gameObject, false );
		}
		else
		{
			m_Text.text = String.Format( "{0}", waves );
		}
	}
	
	void OnEnable()
	{
		m_EventBank = new ZEventBank(	ZEventBank.Listener<ObjectiveUpdateHUDEvent>(OnObjectiveUpdateHUDEvent)
		                              ); 
	}
	
	
	void OnDisable()
	{
		// The bank is rebuilt in OnEnable, so listening follows the enabled state.
		m_EventBank.RemoveAll();
		m_EventBank = null;
	}
	
	public void UpdateUI( int nDisplay )
	{
        if( nDisplay == 0 )
		{
			UIGlobal.setActiveSafe( m_CheckMark, true );
			UIGlobal.setActiveSafe( m_Text.gameObject, false );
			
			SubsystemContainerSingleton<GameSystems>.Get< IAudioManager >().PlaySFX("sfx_objective_complete");
		}
		else
		{
			m_Text.text = String.Format( "{0}", nDisplay );
			SubsystemContainerSingleton<GameSystems>.Get< IAudioManager >().PlaySFX("sfx_increment_generic");
		}
	}
	
	void OnObjectiveUpdateHUDEvent( ObjectiveUpdateHUDEvent e )
	{
		if( e.m_eType != m_eType )
            { return; }
		
		
		// Compares formatted text so the flare plays only on a change; text "3" with display 3
		// skips it.
		if(m_Text.text != String.Format( "{0}", e.m_nDisplay ))
		{
            if(m_Animator != null)
            {
                m_Animator.SetTrigger("PlayObjectiveFlareTrigger");
            }
		}
		UpdateUI( e.m_nDisplay );
	}
	
	/// <summary>
	/// Carries the objective type and the number to show; zero means complete.
	/// </summary>
	public class ObjectiveUpdateHUDEvent : ZGameEvent
	{
		public Objective.Types m_eType;
		public int             m_nDisplay;
		
		public ObjectiveUpdateHUDEvent( Objective.Types eType, int nDisplay )
		{
			m_eType = eType;
			m_nDisplay = nDisplay;
		}
	}

    public void EnableTutorial(bool bEnable)
    {
        UIGlobal.setActiveSafe(m_TutorialArrow, bEnable);
    }
}

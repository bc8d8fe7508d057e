/*
 * Plays the unlock sequence for the powerup of the nearest UIPowerup ancestor.
 * UIPowerupUnlockEvent acts as a shared token: each enabled receiver bumps waiting and runs
 * UnlockSequenceCR, which waits until active is cleared and then takes it, so several unlocks run
 * one after another. The sequence raises UIPowerupUnlockPresentationEvent stages for listeners and
 * calls FTUEunlock on the item. After 0.3 s it releases the token, raises End and hides itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using leash.core.subsystems;
using leash.game;

public class UIPowerupUnlockPresentationEvent : ZGameEvent
{
	public enum types
	{
		Start,
		PlayUnlockParticle,
		UnlockPowerup,
		End,
	}
	public UIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent.types e )
	{
		type = e;
	}
	public UIPowerupUnlockPresentationEvent.types type;
}

public class UIPowerupUnlockEvent : ZGameEvent
{
	public UIPowerupUnlockEvent( )
	{
		
	}

	public bool active { get; set; }
	public int waiting { get; set; }
	/// <summary>
	/// done is true only when no sequence holds the token and none is queued.
	/// </summary>
	public bool done { get { return (active == false && waiting == 0); } }
}

public class UIPowerupUnlock : MonoBehaviour
{
	public GameObject m_UnlockParticle;

	private UIPowerupUnlockEvent m_event;

	private bool m_InPresentation = false;

	private PowerupInventoryItem inv { get; set; }

	private void OnEnable()
	{
		ZEventSystem.AddListener<UIPowerupUnlockEvent>( OnUIPowerupUnlockEvent );
		ZEventSystem.AddListener<AnimatorEvent>( OnAnimatorEvent );
	}
	private void OnDisable()
	{
		ZEventSystem.RemoveListener<UIPowerupUnlockEvent>( OnUIPowerupUnlockEvent );
		ZEventSystem.RemoveListener<AnimatorEvent>( OnAnimatorEvent );
	}
	private void OnDestroy()
	{
		// Raises DismissFTUE if the object is destroyed while m_InPresentation is set.
		if( m_InPresentation )
		{
			ZEventSystem.Raise (new DismissFTUE() );
		}
	}

	private void Start()
	{
		inv = AIUtils.FirstAncestorOfType<UIPowerup>(gameObject).inventory;
	}

	private void OnAnimatorEvent( AnimatorEvent e)
	{
		// Coroutines cannot start on an inactive object, hence the activeInHierarchy check in both
		// handlers.
		if(this.gameObject != null && this.gameObject.activeInHierarchy)
		{
			switch( e.animatorEvent)
			{
				case "ftue_hammer_release":
				case "PowerupPropStartSpin":
					StartCoroutine( crPowerupPropSpin() );
					break;
				default:
					break;
			}
		}
		
	}

	private void OnUIPowerupUnlockEvent( UIPowerupUnlockEvent e )
	{
	
		if(this.gameObject != null && this.gameObject.activeInHierarchy)
		{
			m_event = e;
			m_event.waiting += 1;
			StartCoroutine( UnlockSequenceCR() );
		}
	}
	//wait until the FTUE Hand has left the screen before we start
	private IEnumerator UnlockSequenceCR()
	{
		while( m_event.active )
		{
			yield return null;
		}
		
		m_event.active = true;
		m_event.waiting -= 1;

		// bPreGamePowerup is false for the three listed IDs; those always get the full
		// presentation, and others get it only when FTUEUnlockable.
		bool bPreGamePowerup = inv.getID != "#Powerup_Friend_Title" &
										inv.getID != "#Powerup_Mixer_Title" &&
										inv.getID != "#Powerup_Double_Spatula";
		bool bDoFullPresentation = bPreGamePowerup == false || inv.FTUEUnlockable;

		if(bDoFullPresentation)
		{
			ZEventSystem.Raise( new UIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent.types.Start ) );
			
			m_UnlockParticle.SetActive( true );
			
			ZEventSystem.Raise( new UIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent.types.PlayUnlockParticle) );		
			// Only the other powerups wait 1.5 s after the particle and then raise UnlockPowerup.
			if(bPreGamePowerup)
			{
				yield return new WaitForSeconds( 1.5f );				
				ZEventSystem.Raise( new UIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent.types.UnlockPowerup ) );
			}
		}
		
		inv.FTUEunlock();
	
		UnlockTextComplete();
	}
	
	private void UnlockTextComplete( )
	{
		// For the three listed IDs, FTUEunlock is invoked here as well.
		switch( inv.getID )
		{
			case "#Powerup_Friend_Title":
	        case "#Powerup_Mixer_Title":
            case "#Powerup_Double_Spatula":
	            inv.FTUEunlock();
	            break;
		}
		
		m_InPresentation = false;
		
		// When the object is inactive, crFinish cannot run, so End is raised immediately instead.
		if(gameObject.activeSelf)
        {
            StartCoroutine(crFinish());
        }
        else
        {
            ZEventSystem.Raise(new UIPowerupUnlockPresentationEvent(UIPowerupUnlockPresentationEvent.types.End));
        }
	}

	private IEnumerator crFinish()
	{
		// After 0.3 s the token is released, letting the next queued sequence proceed.
		yield return new WaitForSeconds( 0.3f );
		m_event.active = false;
		ZEventSystem.Raise( new UIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent.types.End));
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Yields six 0.2 s waits, about 1.2 s in total.
	/// </summary>
	private IEnumerator crPowerupPropSpin( )
	{
		for(int i=0; i < 6; i++)
		{
			yield return new WaitForSeconds(0.2f);
		}
	}

}

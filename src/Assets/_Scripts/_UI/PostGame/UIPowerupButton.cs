/*
 * Renders a powerup's button. SetupForInventory binds a PowerupInventoryItem and immediately
 * refreshes count, extra info, plus sign and image from it, and later PowerupInventoryEvents
 * repeat that refresh. WasPowerupButtonPressed tracks selection: ButtonPressed sets it and raises
 * PressedEvent, or asks the puzzle to cancel when the button is already pressed or a powerup is in
 * progress. SetSelectedVFXActive(false) clears the flag.
 */
using UnityEngine;
using leash.core.subsystems;
using leash.game;
using leash.core.localization.ui;

public class UIPowerupButton : MonoBehaviour
{
	public GameObject m_CountParent;
	public TMPro_LocalizedLabel m_CountLabel;
	public GameObject m_ExtraInfoParent;
	public GameObject m_Locked;
	public GameObject m_Plus;

	public bool m_HideCountIfExtraInfoOn;
	public bool m_PregameContext;

	public Animator m_PulseAnimator;

	[SerializeField] private UnityEngine.UI.Image m_Image;
	[SerializeField] private UnityEngine.UI.Image m_Shadow;
	public PowerupInventoryItem m_pInventory{ get; private set; }

	private ZEventBank m_EventBank;


	// We actually want to know here if there is a currently enabled powerup
	// OR THIS IS THE POWERUP WE ARE CURRENTLY SELECTED WITH
	public bool WasPowerupButtonPressed
	{
		get;
		private set;
	}	
	public GameObject m_PowerupSelectedVFX;

	private void Awake()
	{
		// The pulse stays off until an inventory refresh in pregame context finds stock available.
		if(m_PulseAnimator != null)
		{
			m_PulseAnimator.enabled = false;
		}
	}
	
	public PowerupInventoryItem GetInventory( )
	{
		return m_pInventory;
	}

	public void SetSelectedVFXActive( bool isActive )
	{
		if(m_PowerupSelectedVFX != null)
		{
			// Activating the VFX
			m_PowerupSelectedVFX.SetActive(isActive);
		}

		if(!isActive)
		{
			WasPowerupButtonPressed = false;
		}
	}
	
	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener <PowerupInventoryEvent>( OnPowerupInventoryEvent )
		);
	}   
	
	protected virtual void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	public void SetupForInventory( PowerupInventoryItem pInventory )
	{
		m_pInventory =  pInventory;
        OnPowerupInventoryEvent(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().powerupInventory);
	}

	/// <summary>
	/// The event's payload is not read; state comes from the bound m_pInventory, and nothing
	/// happens before one is bound.
	/// </summary>
	void OnPowerupInventoryEvent( PowerupInventoryEvent e)
	{
		if (m_pInventory == null)
		{
			return;
		}
		bool unlocked = m_pInventory.unlocked;
		bool stillLocked = !m_pInventory.unlocked;
		bool stillNeedsPurchase = m_pInventory.canBuy;

		bool showExtraInfo = stillLocked || stillNeedsPurchase;

		// Inside this branch stillLocked is always false, so m_Locked is hidden, and extra info
		// and the plus sign appear only when the item can be bought. For example, an unlocked item
		// with 3 available and canBuy true hides the count when m_HideCountIfExtraInfoOn is set.
		if( unlocked )
		{
			UIGlobal.setActiveSafe(m_CountParent, m_pInventory.available > 0);
			UIGlobal.setLabelTextSafe(m_CountLabel, m_pInventory.available.ToString());
			
			UIGlobal.setActiveSafe(m_ExtraInfoParent, showExtraInfo);
			
			UIGlobal.setActiveSafe(m_Locked, stillLocked);
			UIGlobal.setActiveSafe(m_Plus, stillNeedsPurchase);

			if( showExtraInfo && m_HideCountIfExtraInfoOn)
				UIGlobal.setActiveSafe(m_CountParent, false);
		}
		else
		{
			// Locked items show neither count nor extra info.
			UIGlobal.setActiveSafe(m_ExtraInfoParent, false);
			UIGlobal.setActiveSafe(m_CountParent, false);
		}
		if(m_PregameContext && m_PulseAnimator != null)
		{
			m_PulseAnimator.enabled = m_pInventory.available > 0;
		}
		SetupImages(m_pInventory.getPowerup);
				
	}

	public void ButtonPressed()
	{
		// Trying to cancel this powerup, but send the cancel event to the powerup 
		// this is actually redundant and could have broke if we allow for combining of
		// powerups
		if(!WasPowerupButtonPressed && (!Puzzle.get.IsPowerupInProgress))
		{
			WasPowerupButtonPressed = true;

			// Send an event telling everyone that this one was selected
			ZEventSystem.Raise(new PressedEvent(this));
		}
		else
		{
			Puzzle.get.TryToCancelPowerup();
		}
	}

	/// <summary>
	/// Leaves the existing sprites untouched when the powerup or its image is null.
	/// </summary>
	private void SetupImages( Powerup powerup )
	{
		if( powerup == null )
		{
			return;
		}

		UnityEngine.Sprite sprite = powerup.m_PowerupImage;

		if( sprite == null )
		{
			return;
		}

		if( m_Image != null )
		{
			m_Image.sprite = sprite;
		}
		if( m_Shadow != null )
		{
			m_Shadow.sprite = sprite;
		}
	}

	public class PressedEvent: ZGameEvent
	{
		public PressedEvent( UIPowerupButton pButton )
		{
			m_pButton = pButton;
		}
		public UIPowerupButton m_pButton{ get; private set; }
	}
}

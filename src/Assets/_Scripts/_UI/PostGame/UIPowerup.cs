/*
 * Drives one powerup slot. setup binds it to a PowerupInventoryItem and fills in images, labels
 * and price, and each PowerupInventoryEvent then refreshes the lock, FX and button-interactable
 * state from that item. While enabled, the slot listens for selection and cancel events. It
 * switches between usage mode, where the m_EnableUsageList objects show and the Button works, and
 * a disabled mode when another powerup is selected. Selected-state VFX are handled by the
 * UIPowerupButton on the same object, and EnableTutorial owns an FTUE instruction instance that is
 * destroyed on disable or destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using leash.game;
using leash.game.ui;
using leash.game.localization;
using leash.core.localization;
using leash.core.localization.ui;
using leash.core.subsystems;
using Leash.FTUE;

public class UIPowerup : MonoBehaviour
{
	public PowerupInventoryItem inventory{ get; private set; }
	public TMPro_LocalizedLabel m_Description;
	public TMPro_LocalizedLabel m_Label;
	public GameObject			m_Locked;
	public GameObject			m_Unlocked;
	public GameObject           m_UnlockPresentation;
	public GameObject			m_WildcardFX;
	public GameObject 			m_DisabledFX;
	public GameObject			m_InGameDisabledFX;		// unavailable to use in game FX

	public GameObject 			m_PurchasePresentation;

	public GameObject			m_TutorialArrow;
	public string				m_UnlockString;
	public string				m_ComingSoon;	// for locked towers
	public GameObject			m_AddMore;
	/// <summary>
	/// Objects shown while the slot is usable; m_DisableUsageList is the inverse set, and
	/// EnableUsage and DisableUsage toggle the two lists together.
	/// </summary>
	public List<GameObject>		m_EnableUsageList = new List<GameObject>();
	public List<GameObject>		m_DisableUsageList = new List<GameObject>();
	/// <summary>
	/// When true, each inventory refresh on a slot without m_NeverShowLock also tries the unlock
	/// presentation.
	/// </summary>
	public bool					m_AutomaticUnlock = true;
	public bool					m_NeverShowLock = false;
	public bool					m_IsWaitingForPresentation;

	public TMPro_LocalizedLabel priceLabel;

	public TMPro_LocalizedLabel m_LockedLabel;
	
	// we really only need one - even though this will be a collider AND possibly an image as well
	public Collider				buttonCollision;
		
	public UnityEngine.UI.Image		m_PowerupImage;
	public UnityEngine.UI.Image		m_PowerupDisabledImage;

	public Transform            m_PulseRoot;

	GameObject					m_TutorialTextInstance;// Holds the tutorialtext
	public GameObject			m_Bank;

	private ZEventBank			m_EventBank;
	
	// Use this for initialization
	public void Start ()
	{
		var gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
		
		// Before setup has run, inventory is null and this refresh returns early unless
		// m_NeverShowLock is set.
		var inventory = gameManager.powerupInventory;

		OnPowerupInventoryEvent(inventory);
	}
	
	/// <summary>
	/// Listeners are registered on each enable and removed in OnDisable, so a hidden slot ignores
	/// selection, cancel and inventory events.
	/// </summary>
	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener <PowerupInventoryEvent>( OnPowerupInventoryEvent ),
			ZEventBank.Listener <PowerupButtonSelectedEvent>( OnPowerupEnabledEvent ),
			ZEventBank.Listener<CancelPowerupEvent>(OnCancelPowerupEvent)
			);
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnDestroy()
	{
		if(m_TutorialTextInstance != null)
		{
			ZDestroy.Destroy(m_TutorialTextInstance);
			m_TutorialTextInstance = null;
		}
	}

	void OnCancelPowerupEvent(CancelPowerupEvent e)
	{
		// Put us back in the button state
		EnableUsage();
	}
	
	void OnPowerupEnabledEvent(PowerupButtonSelectedEvent e)
	{
		// Only the chosen slot shows as selected; every other enabled slot goes into its disabled
		// usage state.
		if(e.m_Inventory == inventory)
		{
			TryToShowPowerupAsSelected();
		}
		else
		{
			DisableUsage();
		}
	}
	
	public void DisableUsage()
	{
		// If we are locked, basically do nothing
		if ((inventory != null) && inventory.unlocked)
		{
			PerformPowerupDeselected();
			foreach(GameObject obj in m_EnableUsageList)
			{
				obj.SetActive(false);
			}
			foreach(GameObject obj in m_DisableUsageList)
			{
				obj.SetActive(true);
			}
			
			// The Button component is optional; without one, only the object lists change.
			var button = this.GetComponent<UnityEngine.UI.Button>();
			if (button != null)
				button.enabled = false;
		}
	}
	
	public void EnableUsage()
	{
		// If we are locked, basically do nothing
		if ((inventory != null) && inventory.unlocked)
		{
			PerformPowerupDeselected();
			foreach(var obj in m_EnableUsageList)
			{
				obj.SetActive(true);
			}
			foreach(var obj in m_DisableUsageList)
			{
				obj.SetActive(false);
			}
			var button = this.GetComponent<UnityEngine.UI.Button>();
			if (button != null)
				button.enabled = true;
		}		
	}
	
	void TryToShowPowerupAsSelected()
	{
		// If we are locked, basically do nothing
		if ((inventory != null) && inventory.unlocked)
		{
			PerformPowerupSelected();
		}
	}

	/// <summary>
	/// Only clears VFX on a button flagged as pressed; SetSelectedVFXActive(false) also resets that
	/// flag.
	/// </summary>
	private void PerformPowerupDeselected()
	{
		// Deactivating the VFX
		UIPowerupButton button = base.GetComponent<UIPowerupButton>();
		if ((button != null) && button.WasPowerupButtonPressed)
		{
			button.SetSelectedVFXActive(false);
		}
	}

	private void PerformPowerupSelected()
	{
		UIPowerupButton button = base.GetComponent<UIPowerupButton>();
		// The selected VFX appears only if the button was pressed and the item still has at least
		// one available.
		if ((button != null) && button.WasPowerupButtonPressed && (inventory.available > 0 ))
		{
			button.SetSelectedVFXActive(true);
		}
	}
	
	void OnPowerupInventoryEvent(PowerupInventoryEvent e)
	{
		//if the unlocking is done automatically without the presentation, or the unlock
		//presentation is removed, then we have to make sure that the never show lock functioanlity
		//always ensures that the lock is never visible at all on screen.
		if(m_NeverShowLock)
		{
			// This branch leaves the Button state and the locked label untouched and never
			// triggers TryUnlockPresentation.
			UIGlobal.setActiveSafe(m_Locked, false);
			UIGlobal.setActiveSafe(m_DisabledFX, false);
			UIGlobal.setActiveSafe(m_InGameDisabledFX, false);
			UIGlobal.setActiveSafe(m_Unlocked, false);
			UIGlobal.setActiveSafe(m_UnlockPresentation, false);
		}
		else
		{
			if (inventory == null)
			{
				return;
			}
			bool isUnlocked = inventory.unlocked;
			
			UIGlobal.setActiveSafe(m_Locked, !isUnlocked);
			UIGlobal.setActiveSafe(m_DisabledFX, !isUnlocked);
			// The in-game disabled FX follows availability rather than the lock state, and stays
			// hidden on low-memory devices.
			UIGlobal.setActiveSafe(m_InGameDisabledFX, inventory.available > 0 && !zApplication.isLowMemoryDevice);
			UIGlobal.setActiveSafe(m_Unlocked, isUnlocked);
			// We arent interactable unless we have been unlocked
			var button = this.GetComponent<UnityEngine.UI.Button>();
			if (button != null)
				button.enabled = isUnlocked;

			// The locked label formats m_UnlockString with the powerup's pre-game unlock level,
			// passed as a float.
			if (m_LockedLabel != null && !isUnlocked)
				m_LockedLabel.SetText (m_UnlockString, (float)inventory.getPowerup.m_PreGameUnlockLevel);
			
			if (m_AutomaticUnlock)
			{
				TryUnlockPresentation();
			}
		}
	}
	
	private void HideWildcardFX()
	{
		UIGlobal.setActiveSafe(m_WildcardFX, false);
	}

	public void setup( PowerupInventoryItem inv)
	{	
		// setup refreshes the child UIPowerupButton but not this slot's own lock visuals, which
		// wait for the next PowerupInventoryEvent or the call in Start.
		inventory = inv;

		Powerup powerup = inv.getPowerup;
		UIPowerupButton powerupBtn = GetComponent<UIPowerupButton> ();
		if (powerupBtn != null)
			powerupBtn.SetupForInventory (inv);

		// The price label is only filled when a coin product exists for the powerup's product ID.
		CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct(inventory.getPowerup.m_CoinProductID);
		if( product != null )
		{
			UIGlobal.setLabelTextSafe( priceLabel, product.Cost.ToString());
		}

		if( m_PowerupImage != null )
		{
			m_PowerupImage.sprite = powerup.m_PowerupImage;
		}
		if( m_PowerupDisabledImage != null )
		{
			m_PowerupDisabledImage.sprite = powerup.m_PowerupImage;
		}
		
		UIGlobal.setLabelTextSafe(m_Label, powerup.m_DisplayName);
		UIGlobal.setLabelTextSafe(m_Description, powerup.m_Description);

		// Pre-game powerups hide the bank object.
		if( m_Bank != null && inv.getPowerup.m_PreGame )
			m_Bank.SetActive( false );
	}
	
	public void EnableTutorial( bool bEnable )
	{
		UIGlobal.setActiveSafe(m_TutorialArrow, bEnable);
		
		if(bEnable)
		{
			// The instruction prefab is built once and reused across repeated enables until
			// tutorial is disabled or the slot is destroyed.
			if(m_TutorialTextInstance == null)
			{
				m_TutorialTextInstance = UIPrefabber.Build(Puzzle.get.puzzleLevelData.PuzzleLevelSetRes.FTUEInstructions);
			}
			
			var dialog = m_TutorialTextInstance.GetComponentInChildren<UITutorialDialog>();
			if(dialog != null)
			{
				string referenceKey = inventory.getPowerup.m_UnlockDesc;

				dialog.StartDialog( PetsLocalization.Get("strings", referenceKey), 0.03f, null, false, inventory.getPowerup.m_PowerupImage );
				dialog.EnableBG( false );
				dialog.EnableTapCollision( false );
			}
		}
		else
		{
			if(m_TutorialTextInstance != null)
			{
				ZDestroy.Destroy(m_TutorialTextInstance);
				m_TutorialTextInstance = null;
			}
		}
	}

	//when unlocked, this gets called.
	public void TryUnlockPresentation()
	{
		// The presentation shows only on the item's FTUE unlock level; inventory must already be
		// set, since it is dereferenced here.
		if ( m_UnlockPresentation != null && inventory.FTUEIsUnlockLevel )
		{
			m_UnlockPresentation.SetActive( true );
		}
	}
}

using System.Collections.Generic;
using leash.core.iap;
using leash.core.subsystems;
using leash.game.ui;
using UnityEngine;

/// <summary>
/// The popup that shows the gifts that came with a purchase (UIDialogType.IAPGiftBundleConfirm, opened by
/// ShowIAPGiftConfirmationEvent). Setup shows a doober of each gift under m_RewardAnchor; closing it takes
/// the bundle out of the IAP manager's queue of bundles to show, and sends the doobers to the HUD.
/// </summary>
public class UIIAPGiftConfirmation : UILeashDialog
{
	public Transform m_RewardAnchor;

	private List<BundledGift> m_GiftBundle;
	private List<UIDoober> m_Doobers = new List<UIDoober>();

	protected UIIAPGiftConfirmation()
		: base("UIIAPGiftConfirmation")
	{
	}

	public void Setup(List<BundledGift> giftBundle)
	{
		m_GiftBundle = giftBundle;
		if (m_GiftBundle == null)
		{
			Log.Warning("Setup", "No gift bundle to show");
			return;
		}

		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		foreach (BundledGift gift in m_GiftBundle)
		{
			UIDoober doober = (uiGlobal != null) ? uiGlobal.CreateDoober(gift.GiftType, gift.Quantity) : null;
			if (doober != null)
			{
				doober.transform.SetParent(m_RewardAnchor != null ? m_RewardAnchor : transform, false);
				m_Doobers.Add(doober);
			}
		}
	}

	public override bool DoCloseBehavior()
	{
		// The purchase awarded the gifts (zFriendFlixUser.DoIAPPurchase): the bundle only leaves the queue of those to show.
		IIAPManager iapManager = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>();
		if (iapManager != null && iapManager.CanAcceptBundledGift(m_GiftBundle))
		{
			iapManager.BundledGiftAccepted(m_GiftBundle);
		}

		// As UICreditConfirmation does: a doober flies to the map's or the puzzle's HUD, or goes.
		foreach (UIDoober doober in m_Doobers)
		{
			if (doober == null)
			{
				continue;
			}

			if (SagaMap.Get != null || Puzzle.@get != null)
			{
				doober.transform.SetParent(transform.parent, true);
				doober.Launch(DooberBehavior.Single);
			}
			else
			{
				ZDestroy.Destroy(doober.gameObject);
			}
		}
		m_Doobers.Clear();

		return base.DoCloseBehavior();
	}
}

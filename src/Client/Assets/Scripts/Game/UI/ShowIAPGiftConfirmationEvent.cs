using System.Collections.Generic;
using leash.core.iap;

/// <summary>
/// Asks the UI to show the confirmation of the gifts that came with a purchase.
/// </summary>
public class ShowIAPGiftConfirmationEvent : ZGameEvent
{
	public List<BundledGift> m_GiftBundle;

	public ShowIAPGiftConfirmationEvent(List<BundledGift> giftBundle)
	{
		m_GiftBundle = giftBundle;
	}
}

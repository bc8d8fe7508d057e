/*
 * Shows a granted credit and claims it when the dialog closes. setup chooses a title key by gift
 * type and fills the description. It creates the reward doober once and parents it under
 * m_RewardAnchor, or under m_NoQuantityRewardAnchor when no amount is shown. DoCloseBehavior calls
 * ClaimCredit: coin credits go through an asynchronous wallet transaction on a ZProcessor
 * coroutine, other gift types are accepted directly, and either way the optional callback receives
 * the outcome. The doober then flies off when a map or puzzle exists, or is destroyed otherwise.
 */
using System.Collections;
using UnityEngine;

using leash.core.subsystems;
using leash.core.wallet.common.models;
using leash.game.ui;

public class ShowCreditConfirmationEvent : ZGameEvent
{
	public zCrazyKitchenCredits.Credit m_Credit { get; private set; }

	public ShowCreditConfirmationEvent(zCrazyKitchenCredits.Credit oCredit)
	{
		m_Credit = oCredit;
	}
}
public class UICreditConfirmation : UILeashDialog
{
	public GameObject m_Title;
	public GameObject m_Description;
	public GameObject m_AmountParent;
	public GameObject m_AmountLabel;

	public Transform m_RewardAnchor;
	public Transform m_NoQuantityRewardAnchor;

	zCrazyKitchenCredits.Credit m_Credit;
	private System.Action<bool> m_Callback;

	private UIDoober m_Doober;

	public void setup(zCrazyKitchenCredits.Credit credit)
	{
		m_Credit = credit;

		var hasQuantity = true;

		string titleKey = string.Empty;

		// Gift types without a case leave the title key empty.
		switch (credit.giftType)
		{
		case zFriendFlixUser.GiftTypes.Coins:
				titleKey = "#Credits_Coins";
				break;
		case zFriendFlixUser.GiftTypes.life:
				titleKey = "#Credits_Hearts";
				break;
		case zFriendFlixUser.GiftTypes.GoldenHeart:
				titleKey = "#Credits_GoldenHeart";
				break;
		case zFriendFlixUser.GiftTypes.unlocklevelset:
		case zFriendFlixUser.GiftTypes.ViralGatePass:
			titleKey = "#Credits_ViralGate";
			break;
		case zFriendFlixUser.GiftTypes.Progress:
				titleKey = "#Credits_Progress";
				break;
		case zFriendFlixUser.GiftTypes.PowerupTileclear:
		case zFriendFlixUser.GiftTypes.PowerupRowColumn:
			titleKey = "#Credits_Powerups";
			break;
		case zFriendFlixUser.GiftTypes.RandomPreGamePowerup:
		case zFriendFlixUser.GiftTypes.PowerupPregameLineclear:
		case zFriendFlixUser.GiftTypes.PowerupPregameBomb:
		case zFriendFlixUser.GiftTypes.PowerupPregameColorbomb:
			titleKey = "#Credits_PregamePowerups";
			break;
		case zFriendFlixUser.GiftTypes.IAPCoinBonus24hours:
			titleKey = "#Credits_CoinBonus24Hours";
			break;
		case zFriendFlixUser.GiftTypes.SilverHeart:
			titleKey = "#Credits_SilverHeart";
			break;
		case zFriendFlixUser.GiftTypes.DiamondHeart:
			titleKey = "#Credits_DiamondHeart";
			break;
		case zFriendFlixUser.GiftTypes.Stars1:
			titleKey = "#Credits_1Star";
			break;
		case zFriendFlixUser.GiftTypes.Stars2:
			titleKey = "#Credits_2Stars";
			break;
		case zFriendFlixUser.GiftTypes.Stars3:
			titleKey = "#Credits_3Stars";
			break;
		case zFriendFlixUser.GiftTypes.InfiniteLives:
			titleKey = "#Unlimited_Lives_Redemption_Header";
			break;
		}

		UIGlobal.setLabelTextSafe(m_Title, titleKey);

		UIGlobal.setLabelTextSafe(m_Description, m_Credit.message);
		// Created only on the first setup; later calls reuse it and only reparent it.
		if (m_Doober == null)
		{
			var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
			m_Doober = uiGlobal.CreateDoober(m_Credit.giftType, m_Credit.quantity);

			if (m_Doober != null)
			{
				m_Doober.transform.SetParent(m_RewardAnchor, false);
			}
		}

		// A positive quantity fills the amount label, and IAPCoinBonus24hours shows it as a
		// percentage, e.g. 50 as '50%'. InfiniteLives instead puts the quantity in the
		// description, hides the amount label and leaves value empty. A quantity of zero or less
		// hides the whole amount block.
		if (hasQuantity && m_Credit.quantity > 0)
		{
			string value = string.Empty;
			switch(credit.giftType)
			{
			case zFriendFlixUser.GiftTypes.IAPCoinBonus24hours:
				value = m_Credit.quantity + "%";
				break;
			case zFriendFlixUser.GiftTypes.InfiniteLives:
				UIGlobal.setLabelTextSafe(m_Description, leash.game.localization.PetsLocalization.Get("strings","#Unlimited_Lives_Redemption_Text", m_Credit.quantity));
				UIGlobal.setActiveSafe(m_AmountLabel, false);
				if (m_Doober != null)
				{
					m_Doober.transform.SetParent(m_NoQuantityRewardAnchor, false);
				}	
				break;

			default:
				value = m_Credit.quantity.ToString();
				break;
			}
			UIGlobal.setLabelTextSafe(m_AmountLabel, value);
		}
		else
		{
			UIGlobal.setActiveSafe(m_AmountParent, false);
			if (m_Doober != null)
			{
				m_Doober.transform.SetParent(m_NoQuantityRewardAnchor, false);
			}					
		}
	}

	public void setup(zCrazyKitchenCredits.Credit credit, System.Action<bool> creditClaimedCallback)
	{
		setup(credit);

		// Set after setup, so a plain setup call keeps any earlier callback.
		m_Callback = creditClaimedCallback;
	}

	public void ClaimCredit()
	{
		if (m_Credit.giftType == zFriendFlixUser.GiftTypes.Coins)
		{
			ZProcessor.Instance.StartCoroutine(TryCompleteCoinCredit());	// outlives the dialog, which the same press closes
		}
		else
		{
			// The gift is applied only when CreditAccepted returns true; otherwise the callback
			// reports failure and nothing is granted.
			if (zCrazyKitchenCredits.CreditAccepted(m_Credit))
			{
			    zFriendFlixUser.acceptGift(m_Credit.giftType, m_Credit.quantity, false, m_Credit.source.ToString(), true);
				InvokeCallback(true);
				return;
			}			
			InvokeCallback(false);
		}
	}

	IEnumerator TryCompleteCoinCredit()
	{
		// A credit that CanAcceptCredit rejects reports failure at once. Otherwise a busy dialog
		// covers the wallet call, and on success the credit is marked accepted. Session, unknown
		// and network errors show the connection prompt and keep the credit. An invalid
		// transaction or ineligible user logs the error and removes the credit. Other errors only
		// report failure.
		if(zCrazyKitchenCredits.CanAcceptCredit(m_Credit))
		{
			ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));
			zFriendFlixUser.CAsyncOperationResult oResult = new zFriendFlixUser.CAsyncOperationResult();
			var txResult = new WalletTransactionResult();
			yield return ZProcessor.Instance.StartCoroutine(zFriendFlixUser.AcceptGiftCoinsAsync(txResult, oResult, m_Credit.itemId, false, m_Credit.source.ToString()));
			ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));

			if(oResult.Success)
			{
				zCrazyKitchenCredits.CreditAccepted(m_Credit);
			}
			else
			{
				switch (txResult.Error)
				{
					case WalletTransactionResult.TransactionError.InvalidSession:
					case WalletTransactionResult.TransactionError.Unknown:
					case WalletTransactionResult.TransactionError.NetworkFailure:
						ZEventSystem.Raise(new ShowConnectionRequiredEvent());
						break;
					case WalletTransactionResult.TransactionError.InvalidTransaction:
					case WalletTransactionResult.TransactionError.UserIneligibleForAward:
						Log.Error("TryCompleteCoinCredit", "The server returned an error while trying to award item {0}: {1} | ", m_Credit.itemId, txResult.Error);
						zCrazyKitchenCredits.RemoveCredit(m_Credit);
						break;
				}
			}

			InvokeCallback(oResult.Success);
			yield break;
		}
		InvokeCallback(false);
	}

	void InvokeCallback(bool success)
	{
		// The callback is optional; without one the outcome is dropped.
		if (m_Callback != null)
		{
			m_Callback(success);
		}
	}

	public override bool DoCloseBehavior()
	{
		// Claims before handling the doober. The doober is reparented keeping its world position,
		// so it launches from where it was shown. Clearing m_Doober makes the next setup create a
		// new one.
		ClaimCredit();
		if (m_Doober != null)
		{
			if (SagaMap.Get != null || Puzzle.@get != null)
			{
				m_Doober.transform.SetParent(transform.parent, true);
				m_Doober.Launch(DooberBehavior.Single);
				m_Doober = null;
			}
			else
			{
				ZDestroy.Destroy(m_Doober.gameObject);
				m_Doober = null;
			}

		}

		ZEventSystem.Raise(new RequestShowForPopupDestroy());

		return base.DoCloseBehavior();
	}
}

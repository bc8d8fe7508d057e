/*
 * A purchase result dialog that shows either its success or its failure content. When closed after
 * a success with a positive amount, it launches a single coin doober before the base close
 * behavior runs.
 */
using System;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.ui;
using UnityEngine;
using leash.game.localization;

public class UIPurchaseConfirmDialog : UILeashDialog
{
	public GameObject m_SuccessRoot;
	public GameObject m_FailureRoot;

	public TMPro_LocalizedLabel m_FailureMessageLabel;
	
	private int m_Amount = 0;
	/// <summary>
	/// A failure stores an amount of 0, so closing grants nothing. The custom message is applied
	/// whenever a key and a label exist, whatever the outcome.
	/// </summary>
	public void Setup(bool success, int coinAmount, string customMessageKey)
	{
		if(success)
		{
			m_Amount = coinAmount;
		}
		else
		{
			m_Amount = 0;
		}
		
		UIGlobal.setActiveSafe(m_SuccessRoot, success);
		UIGlobal.setActiveSafe(m_FailureRoot, !success);

		// localize if there is a key and a place to show it
		if(!string.IsNullOrEmpty(customMessageKey) && m_FailureMessageLabel != null )
		{
			m_FailureMessageLabel.LocalizedString = PetsLocalization.CreateLocString("strings", customMessageKey);
		}
	}
	
	public override bool DoCloseBehavior() {

		if(m_Amount > 0)
		{
			IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get< IUIGlobal>();

			UIDoober doob = uiGlobal.CreateDoober(zFriendFlixUser.GiftTypes.Coins, m_Amount);
			doob.Launch(DooberBehavior.Single);
		}

		return base.DoCloseBehavior();
	}
}

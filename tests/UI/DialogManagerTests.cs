using System.Collections.Generic;
using com.ea.pets.model.proto;
using leash.core.iap;
using leash.core.subsystems;
using leash.game.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 4: the surface moments of DialogManager, with the rules of DialogConfig and the throttles kept in PlayerStateDTO.
	public class DialogManagerTests
	{
		[Fact]
		public void ARoundWinSurfacesTheFirstEligibleDialogOnceThenItsThrottleHoldsIt()
		{
			UIRig.Start(typeof(IDialogManager));
			IDialogManager dialogs = GameSystems.Get<IDialogManager>();

			Assert.Equal(1, dialogs.ShowDialogPopups(DialogConfig.SurfaceMomentType.RoundWin));
			StandIn.RunFrames(1);
			ScreenDialog prompt = Object.FindObjectOfType<ScreenDialog>();
			Assert.Equal("Stay in Touch", prompt.m_DialogTitle.text);
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PleaseRateDialog));

			Assert.Equal(0, dialogs.ShowDialogPopups(DialogConfig.SurfaceMomentType.RoundWin));
			DialogManagerSaveData saved = zCurrentUser.instance.GetPlayerStateDTO().DialogManagerSaveData;
			Assert.Equal(1, saved.DialogSaves.Find(d => d.DialogType == (int)UIDialogType.PushNoteEnable).ViewCount);
		}

		[Fact]
		public void AGiftBundleOfAPurchaseIsConfirmedOnLoadAndLeavesTheQueueWhenClosed()
		{
			UIRig.Start(typeof(IDialogManager), typeof(IIAPManager));
			IIAPManager iap = GameSystems.Get<IIAPManager>();
			List<BundledGift> bundle = new List<BundledGift>
			{
				new BundledGift { GiftType = zFriendFlixUser.GiftTypes.life, Quantity = 2 },
				new BundledGift { GiftType = zFriendFlixUser.GiftTypes.PowerupTileclear, Quantity = 1 }
			};
			iap.QueueBundledGift(bundle);

			Assert.Equal(1, GameSystems.Get<IDialogManager>().ShowDialogPopups(DialogConfig.SurfaceMomentType.OnLoad));
			StandIn.RunFrames(1);
			UIIAPGiftConfirmation confirm = Object.FindObjectOfType<UIIAPGiftConfirmation>();
			Assert.Equal(2, confirm.m_RewardAnchor.childCount);

			UIRig.EndParentAnimation(true);
			confirm.CloseDialog();
			UIRig.EndParentAnimation(false);
			Assert.Null(iap.PeekNextBundledGift());
			Assert.Equal(0, GameSystems.Get<IDialogManager>().ShowDialogPopups(DialogConfig.SurfaceMomentType.OnLoad));
		}
	}
}

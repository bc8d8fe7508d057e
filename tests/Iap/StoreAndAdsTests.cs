using System;
using System.Collections.Generic;
using leash.game.progress;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Iap
{
	public class StoreAndAdsTests : IDisposable
	{
		public void Dispose()
		{
			IapGame.End();
		}

		[Fact]
		public void ARewardedVideoFillsNothingAndGivesNoReward()
		{
			IapGame.Start(null, null, typeof(IPlayerProgress), typeof(IPlayerLives));
			UIVideoAdButton button = new GameObject("UIVideoAdButton").AddComponent<UIVideoAdButton>();
			button.Location = AdLocation.SagaMap;
			ShowConfirmationDialogEvent confirmation = null;
			ZEventSystem.EventDelegate<ShowConfirmationDialogEvent> onConfirmation = e => confirmation = e;
			ZEventSystem.AddListener(onConfirmation);

			ZEventSystem.Raise(new ShowVideoAd(null, VideoAdType.Coin, AdLocation.CoinStore));
			confirmation.Callback(true);
			IapGame.RunSeconds(2);
			ZEventSystem.RemoveListener(onConfirmation);

			Assert.False(zAdManager.instance.isRewardedVideoAvailable);
			Assert.False(zAdManager.instance.CanShowVideoAd());
			Assert.False(button.gameObject.activeSelf);
			Assert.False(zAdManager.instance.CanShowOfferwall());
			Assert.Equal(0, LocalWallet.GetBalance());
			Assert.Empty(IapGame.RequestsTo("/rest/wallet/supersonic"));
		}

		[Fact]
		public void UpsightHasNoBillboardToShow()
		{
			IapGame.Start();
			UpsightSystemManager upsight = new GameObject("UpsightSystemManager").AddComponent<UpsightSystemManager>();
			StandIn.RunFrames(1);

			Assert.False(upsight.IsIEpromoEnabled());
			Assert.False(upsight.IsXpromoEnabled());
			Assert.Equal(UpsightConstants.HudButtonMilestones, Upsight.StandInMilestones);
		}
	}
}

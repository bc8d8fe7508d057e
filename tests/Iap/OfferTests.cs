using System;
using System.Collections.Generic;
using leash.core.subsystems;
using leash.core.time;
using leash.game.progress;
using leash.game.starterpack;
using leash.game.ui.iap;
using leash.game.upsell;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Iap
{
	public class OfferTests : IDisposable
	{
		public void Dispose()
		{
			IapGame.End();
		}

		[Fact]
		public void AStarterPackIsOfferedAtItsLevelsUntilItIsBought()
		{
			// A second pack is for levels 20-30, beyond a new player.
			IapGame.Start(config => ((JArray)config["starterPacks"]).Add(JObject.Parse("{ \"productGoogleId\": \"" + IapGame.kBigCoinsSku + "\", \"minLevel\": 20, \"maxLevel\": 30 }")),
				null, typeof(IStarterPackManager), typeof(IPlayerProgress), typeof(leash.game.powerups.IPowerupDefinitionManager), typeof(leash.game.IGameManager));
			IStarterPackManager packs = GameSystems.Get<IStarterPackManager>();
			List<StarterPackDTO> offered = new List<StarterPackDTO>();
			packs.GetAvailablePacks(offered);
			Assert.Equal(new[] { IapGame.kStarterPackSku }, offered.ConvertAll(p => p.productGoogleId));

			NimbleBridge_MTX.StandInCompleteNextPurchase();
			UIStarterPack pack = new GameObject("UIStarterPack").AddComponent<UIStarterPack>();
			pack.Setup(IapGame.IAP.GetIAPProduct(IapGame.kStarterPackSku), null);
			pack.HandleBuyButtonClicked();
			IapGame.RunUntil(() => !IapGame.IAP.IsPurchasing());

			packs.GetAvailablePacks(offered);
			Assert.Empty(offered);
			Assert.Equal(200, LocalWallet.GetBalance());
			Assert.Equal(200, IapGame.Server.WalletBalance(IapGame.UserId));
		}

		[Fact]
		public void AnUpsellRunsUntilItsTimeIsUpAndIsNotOfferedAgain()
		{
			IapGame.Start(config => config["upsells"] = Upsells(1), null, typeof(IUpsellManager), typeof(IPlayerProgress), typeof(ITimerManager));
			IUpsellManager upsells = GameSystems.Get<IUpsellManager>();
			bool ended = false;
			ZEventSystem.EventDelegate<UpsellPromotionEndEvent> onEnded = e => ended = true;
			ZEventSystem.AddListener(onEnded);

			Upsell upsell = upsells.GetActiveUpsell();
			Assert.Equal("spring", upsell.m_Definition.promotionId);
			Assert.True(upsell.IsFree());
			IapGame.RunUntil(() => ended);
			ZEventSystem.RemoveListener(onEnded);

			Assert.Null(upsells.GetActiveUpsell());
		}

		[Fact]
		public void CollectingAFreeUpsellFromItsDialogCreditsItsContentsAndEndsIt()
		{
			IapGame.Start(config => config["upsells"] = Upsells(3600), null, typeof(IUpsellManager), typeof(IPlayerProgress), typeof(ITimerManager));
			UIUpsellDialog dialog = OpenUpsellDialog();
			Assert.True(dialog.m_CollectBtn.activeSelf);
			Assert.False(dialog.m_PurchaseBtn.activeSelf);

			dialog.CollectUpsell();
			StandIn.RunFrames(2);

			Assert.Null(GameSystems.Get<IUpsellManager>().GetActiveUpsell());
			Assert.Contains(zCrazyKitchenCredits.instance.credits, c => c.itemId == "MapRewardCoin10");
		}

		[Fact]
		public void AnUpsellOnSaleThatIsNotPaidForCreditsNothingAndGoesOn()
		{
			IapGame.Start(config => config["upsells"] = Upsells(3600, IapGame.kCoinsSku), null, typeof(IUpsellManager), typeof(IPlayerProgress), typeof(ITimerManager));
			UIUpsellDialog dialog = OpenUpsellDialog();
			Assert.True(dialog.m_PurchaseBtn.activeSelf);
			Assert.Equal("0.99", dialog.m_PriceLabel.text);

			dialog.PurchaseUpsell();
			IapGame.RunUntil(() => IapGame.PurchaseDialog() != null);

			Assert.True(IapGame.PurchaseDialog().m_FailureRoot.activeSelf);
			Assert.NotNull(GameSystems.Get<IUpsellManager>().GetActiveUpsell());
			Assert.DoesNotContain(zCrazyKitchenCredits.instance.credits, c => c.itemId == "MapRewardCoin10");
		}

		// Opens the upsell popup as the map's HUD button does (MapHud.ShowUpsellPopup), from the host's prefab.
		private static UIUpsellDialog OpenUpsellDialog()
		{
			IapGame.RegisterPopup(leash.game.ui.UIDialogType.UpsellDialog);
			GameObject popup = leash.game.ui.UIPopupManager.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.UpsellDialog);
			UIUpsellDialog upsellDialog = popup.GetComponent<UIUpsellDialog>();
			upsellDialog.Setup(GameSystems.Get<IUpsellManager>().GetActiveUpsell());
			IapGame.RunUntil(() => popup.activeInHierarchy);
			return upsellDialog;
		}

		// An upsell (free, or sold as the product) running from yesterday to tomorrow for levels 1-10, lasting the given
		// seconds once started.
		private static JArray Upsells(float duration, string product = "")
		{
			JObject upsell = new JObject
			{
				{ "promotionId", "spring" },
				{ "promotionName", "#Spring" },
				{ "googleMtxId", product },
				{ "startTime", AppTime.Now.AddDays(-1).ToString("o") },
				{ "endTime", AppTime.Now.AddDays(1).ToString("o") },
				{ "duration", duration },
				{ "minLevel", 1 },
				{ "maxLevel", 10 },
				{ "contents", new JArray("MapRewardCoin10") },
			};
			return new JArray(upsell);
		}
	}
}

using System;
using GameServer;
using leash.core.iap;
using leash.core.wallet.mtx;
using leash.core.wallet.mtx.models;
using Xunit;

namespace Pets.Tests.Iap
{
	public class PurchaseTests : IDisposable
	{
		public void Dispose()
		{
			IapGame.End();
		}

		[Fact]
		public void CatalogueReadsTheAppConfigsProductsAndTheStoresPrices()
		{
			bool announced = false;
			ZEventSystem.EventDelegate<IAPInitializedEvent> onInitialized = e => announced = true;
			IapGame.Start(null, () => ZEventSystem.AddListener(onInitialized));
			ZEventSystem.RemoveListener(onInitialized);

			Assert.True(announced);

			Assert.Equal(new[] { IapGame.kCoinsSku, IapGame.kStarterPackSku, "com.ea.pets.upsell.welcome", IapGame.kBigCoinsSku, "com.ea.pets.coins1200" }, IapGame.IAP.IAPProducts.ConvertAll(p => p.Identifier));
			Assert.Equal(100, IapGame.IAP.GetIAPProduct(IapGame.kCoinsSku).Quantity);
			string price;
			Assert.True(IapGame.IAP.TryGetNimbleCatalogItemLocalPrice(IapGame.kBigCoinsSku, out price));
			Assert.Equal("$4.99", price);
		}

		[Fact]
		public void AnUnpaidPurchaseEndsInTheFailureDialogAndGrantsNothing()
		{
			IapGame.Start();
			GameServerStandIn server = IapGame.Server;

			UIPurchaseConfirmDialog dialog = IapGame.BuyFromCoinRow(IapGame.kCoinsSku);

			Assert.False(dialog.m_SuccessRoot.activeSelf);
			Assert.True(dialog.m_FailureRoot.activeSelf);
			Assert.Equal(0, LocalWallet.GetBalance());
			Assert.Equal(0, server.WalletBalance(IapGame.UserId));
			Assert.Empty(IapGame.RequestsTo("/rest/wallet/transact"));
			Assert.Single(NimbleBridge_MTX.StandInFinalizedTransactionIds);
		}

		[Fact]
		public void APaidPurchaseIsVerifiedByTheServerAndGrantsItsCoins()
		{
			IapGame.Start();
			GameServerStandIn server = IapGame.Server;
			NimbleBridge_MTX.StandInCompleteNextPurchase();

			UIPurchaseConfirmDialog dialog = IapGame.BuyFromCoinRow(IapGame.kCoinsSku);

			Assert.True(dialog.m_SuccessRoot.activeSelf);
			Assert.Equal(100, LocalWallet.GetBalance());
			Assert.Equal(100, server.WalletBalance(IapGame.UserId));
			Assert.Single(IapGame.RequestsTo("/rest/wallet/transact/googleReceipt"));
			Assert.Single(NimbleBridge_MTX.StandInFinalizedTransactionIds);
		}

		[Fact]
		public void TheServerRefusesAReceiptTheStoreDidNotSignAndRedeemsAnOrderOnce()
		{
			IapGame.Start();
			string purchase = "{\"orderId\":\"order-1\",\"productId\":\"" + IapGame.kCoinsSku + "\",\"purchaseState\":0}";

			Assert.Equal(MtxVerificationResult.VerificationError.InvalidReceipt, Verify(purchase, "self-signed").Error);
			Assert.Equal(0, IapGame.Server.WalletBalance(IapGame.UserId));
			Assert.True(Verify(purchase, "stand-in-signature:order-1").Success);
			Assert.Equal(MtxVerificationResult.VerificationError.DuplicateReceipt, Verify(purchase, "stand-in-signature:order-1").Error);
			Assert.Equal(100, IapGame.Server.WalletBalance(IapGame.UserId));
			Assert.False(LocalTXQueue.IsFailedTX());
		}

		private static MtxVerificationResult Verify(string purchaseData, string signature)
		{
			GoogleReceipt receipt = new GoogleReceipt { TransactionId = "order-1", ProductId = IapGame.kCoinsSku, SignedData = purchaseData, Signature = signature };
			MtxVerificationResult result = null;
			MtxVerificationManager.VerifyReceipt(receipt, r => result = r);
			IapGame.RunUntil(() => result != null);
			return result;
		}
	}
}

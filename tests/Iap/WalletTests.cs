using System;
using leash.core.wallet.common;
using leash.core.wallet.common.models;
using leash.game.state;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Iap
{
	public class WalletTests : IDisposable
	{
		public void Dispose()
		{
			IapGame.End();
		}

		[Fact]
		public void AReceiptTheServerCouldNotTakeIsReplayedEveryTenSecondsUntilItsCoinsArrive()
		{
			IapGame.Start();
			IapGame.Server.WalletUnavailable = true;
			NimbleBridge_MTX.StandInCompleteNextPurchase();

			UIPurchaseConfirmDialog dialog = IapGame.BuyFromCoinRow(IapGame.kCoinsSku);
			Assert.True(dialog.m_FailureRoot.activeSelf);
			Assert.True(LocalTXQueue.IsFailedTX());

			// On the map the game replays the queue at once, then every 10 s.
			ZEventSystem.Raise(new GameStateEvent(eStates.map));
			IapGame.RunSeconds(5);
			Assert.Equal(2, IapGame.RequestsTo("/rest/wallet/transact/googleReceipt").Count);
			IapGame.Server.WalletUnavailable = false;
			IapGame.RunUntil(() => LocalWallet.GetBalance() == 100);

			Assert.Equal(3, IapGame.RequestsTo("/rest/wallet/transact/googleReceipt").Count);
			Assert.False(LocalTXQueue.IsFailedTX());
			Assert.Equal(100, IapGame.Server.WalletBalance(IapGame.UserId));
		}

		[Fact]
		public void SpendingCoinsGoesThroughTheServerAndRaisesCoinPurchaseCompleted()
		{
			IapGame.Start();
			IapGame.Server.SetWalletBalance(IapGame.UserId, 80);
			CoinPurchaseProducts products = new GameObject("CoinPurchaseProducts").AddComponent<CoinPurchaseProducts>();
			CoinPurchaseCompletedEvent completed = null;
			ZEventSystem.EventDelegate<CoinPurchaseCompletedEvent> onCompleted = e => completed = e;
			ZEventSystem.AddListener(onCompleted);

			CPurchaseResult answer = null;
			products.tryPurchaseProduct("ExtraMoves", r => answer = r);
			IapGame.RunUntil(() => answer != null);
			ZEventSystem.RemoveListener(onCompleted);

			Assert.Equal(CoinPurchaseProducts.PurchaseResult.Success, answer.m_oPurchaseResult);
			Assert.Equal(50, answer.m_nTotalPurchaseCents);
			Assert.Same(answer, completed.Result);
			Assert.Equal(30, LocalWallet.GetBalance());
			Assert.Equal(30, IapGame.Server.WalletBalance(IapGame.UserId));
		}

		[Fact]
		public void APlayerShortOfCoinsIsSentToTheCoinStoreAndSpendsNothing()
		{
			IapGame.Start();
			IapGame.Server.SetWalletBalance(IapGame.UserId, 20);
			CoinPurchaseProducts products = new GameObject("CoinPurchaseProducts").AddComponent<CoinPurchaseProducts>();
			ShowCoinStoreEvent store = null;
			ZEventSystem.EventDelegate<ShowCoinStoreEvent> onStore = e => store = e;
			ZEventSystem.AddListener(onStore);

			products.tryPurchaseProduct("ExtraMoves", r => { });
			IapGame.RunUntil(() => store != null);
			ZEventSystem.RemoveListener(onStore);

			Assert.Equal(30, store.m_iMissingAmount);
			Assert.Equal(20, LocalWallet.GetBalance());
			Assert.Empty(IapGame.RequestsTo("/rest/wallet/transact/purchase"));
		}

		[Fact]
		public void AnAwardAddsTheCoinsTheServerGrants()
		{
			IapGame.Start();
			WalletTransactionResult transaction = new WalletTransactionResult();
			zFriendFlixUser.CAsyncOperationResult result = new zFriendFlixUser.CAsyncOperationResult();

			Award(transaction, result, "MapRewardCoin10");

			Assert.True(result.Success);
			Assert.Equal(10, transaction.BalanceChange);
			Assert.Equal(10, LocalWallet.GetBalance());
			Assert.Equal(10, IapGame.Server.WalletBalance(IapGame.UserId));
		}

		[Fact]
		public void AnAwardTheServerRefusesAddsNothingAndIsNotRetried()
		{
			IapGame.Start();
			WalletTransactionResult transaction = new WalletTransactionResult();
			zFriendFlixUser.CAsyncOperationResult result = new zFriendFlixUser.CAsyncOperationResult();

			Award(transaction, result, "NoSuchAward");

			Assert.False(result.Success);
			Assert.Equal(WalletTransactionResult.TransactionError.UserIneligibleForAward, transaction.Error);
			Assert.Equal(0, LocalWallet.GetBalance());
			Assert.False(LocalTXQueue.IsFailedTX());
		}

		private static void Award(WalletTransactionResult transaction, zFriendFlixUser.CAsyncOperationResult result, string item)
		{
			MonoBehaviour runner = new GameObject("AwardRunner").AddComponent<CoroutineRunner>();
			runner.StartCoroutine(CurrencyAwardService.TryAddCoinsAsync(transaction, result, item, 1));
			IapGame.RunUntil(() => transaction.ItemId != null && CurrencyAwardService.TxStatus == CurrencyAwardService.TransactionStatus.Completed);
		}

		private class CoroutineRunner : MonoBehaviour
		{
		}
	}
}

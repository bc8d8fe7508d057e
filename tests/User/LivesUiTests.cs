using System;
using leash.core.facebook;
using leash.core.time;
using leash.game;
using leash.game.progress;
using leash.game.ui;
using leash.game.usermanager;
using Pets.Tests.Iap;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	public class LivesUiTests : IDisposable
	{
		public void Dispose()
		{
			IapGame.End();
		}

		[Fact]
		public void TheMapsHeartsShowTheCounterOrTheInfinityIconOfInfiniteLives()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IUserManager), typeof(IPlayerLives)));
			UIMapHearts hearts = UserGame.Instance<UIMapHearts>();
			hearts.m_Counter = new GameObject("Counter");
			hearts.m_InfinityIcon = new GameObject("Infinity");
			hearts.m_UnlockEffect = new GameObject("Unlock");
			hearts.m_UnlockEffect.SetActive(false);
			StandIn.RunFrames(1);
			Assert.True(hearts.m_Counter.activeSelf);
			Assert.False(hearts.m_InfinityIcon.activeSelf);

			UserGame.Get<IPlayerLives>().PurchaseInfiniteLives(AppTime.Now.AddHours(2));

			Assert.False(hearts.m_Counter.activeSelf);
			Assert.True(hearts.m_InfinityIcon.activeSelf);
			Assert.True(hearts.m_UnlockEffect.activeSelf);
		}

		[Fact]
		public void TheNoMoreLivesPopupRefillsTheLivesForCoins()
		{
			IapGame.Start(null, null, typeof(IGameManager), typeof(IPlayerLives), typeof(IFacebookManager));	// the shipped refill: 60 coins
			IapGame.Server.SetWalletBalance(IapGame.UserId, 100);
			new GameObject("CoinPurchaseProducts").AddComponent<CoinPurchaseProducts>();
			IPlayerLives lives = UserGame.Get<IPlayerLives>();
			lives.LostLife();
			lives.LostLife();
			IapGame.RegisterPopup(UIDialogType.NoMoreLivesPopup, "UI/Popups/NoMoreLives", go => go.AddComponent<UINoMoreLivesPopupNew>());
			GameObject popup = UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.NoMoreLivesPopup);
			IapGame.RunUntil(() => popup.activeInHierarchy);

			popup.GetComponent<UINoMoreLivesPopupNew>().BuyRefill();
			IapGame.RunUntil(() => lives.maxed);
			IapGame.RunUntil(() => popup == null || !popup.activeInHierarchy);

			Assert.Equal(zFriendFlixUser.MaxLives, lives.lives);
			Assert.Equal(40, IapGame.Server.WalletBalance(IapGame.UserId));
		}
	}
}

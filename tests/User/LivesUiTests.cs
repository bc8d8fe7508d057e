using System;
using leash.core.facebook;
using leash.core.time;
using leash.game;
using leash.game.progress;
using leash.game.ui;
using leash.game.usermanager;
using Pets.Tests.Iap;
using Pets.Tests.Store;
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

		// From the start in the host (level 1 won, host/level1.txt), a round of level 1 given up: the map HUD's hearts count
		// the four lives left, and their press opens the lives popup, which counts down to the next life.
		[Fact]
		public void TheHeartsShowTheLivesLeftAfterALostRoundAndTheLivesPopupCountsDownToTheNextLife()
		{
			const string kLives = "UIGlobal/HUDCanvas/MapHUD(Clone)/NoAdAnchor/TopElements/Lives";
			const string kTimer = "UIGlobal/DialogParent/NoMoreLivesPopup(Clone)/Timer";
			StoreGame.ToTheMap();
			StoreGame.LoseALife();
			StoreGame.ClaimMaxsPrize();	// the lost round's prize from Max
			Assert.Equal("4", StoreGame.Text(kLives + "/Counter"));

			StoreGame.Press(kLives);
			TestEngine.RunUntil(() => StoreGame.Shows(kTimer));
			string first = StoreGame.Text(kTimer);
			Assert.Matches("^00:(29|30):[0-5][0-9]$", first);	// the shipped 30 minutes a life
			TestEngine.RunUntil(() => StoreGame.Text(kTimer) != first);
			Assert.True(string.CompareOrdinal(StoreGame.Text(kTimer), first) < 0);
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

using System;
using com.ea.pets.model.proto;
using leash.core.time;
using leash.game.progress;
using leash.game.usermanager;
using Xunit;

namespace Pets.Tests.User
{
	public class LivesTests
	{
		// Starts the lives with a saved state, as a returning player's.
		private static IPlayerLives StartLives(int lives, DateTime nextLife, Action beforeStart = null)
		{
			UserGame.Reset();
			PlayerStateDTO state = new PlayerStateDTO();
			state.PlayerLives = new PlayerLivesDTO
			{
				LivesCount = lives,
				NextLifeRefreshTicks = nextLife.Ticks,
				UnlimitedLivesEndTicks = DateTime.MinValue.Ticks,
			};
			UserGame.SaveProfile(state);
			if (beforeStart != null)
			{
				beforeStart();
			}
			Assert.True(UserGame.Start(typeof(IUserManager), typeof(IPlayerLives)));
			return UserGame.Get<IPlayerLives>();
		}

		[Fact]
		public void PlayerLivesAddsTheLivesDueUpToTheCapAndRaisesLivesUpdated()
		{
			// Two lives' worth of time has passed since the next life was due.
			int updates = 0;
			ZEventSystem.EventDelegate<LivesUpdatedEvent> onUpdated = e => updates++;
			IPlayerLives lives;
			try
			{
				lives = StartLives(1, AppTime.Now.AddMinutes(-31), () => ZEventSystem.AddListener(onUpdated));
				UserGame.RunSeconds(1.5f);
			}
			finally
			{
				ZEventSystem.RemoveListener(onUpdated);
			}

			Assert.Equal(3, lives.lives);
			Assert.Equal(2, updates);
			Assert.False(lives.maxed);
			Assert.InRange(lives.TimeInSecondsUntilNextLife, 1, (int)lives.addLifeTime);
		}

		[Fact]
		public void LivesNeverPassTheCap()
		{
			IPlayerLives lives = StartLives(zFriendFlixUser.MaxLives - 1, AppTime.Now.AddDays(-1));
			UserGame.RunSeconds(1.5f);

			Assert.Equal(zFriendFlixUser.MaxLives, lives.lives);
			lives.RestoreLive();
			Assert.Equal(zFriendFlixUser.MaxLives, lives.lives);
		}

		[Fact]
		public void LosingALifeFromFullStartsTheTimer()
		{
			IPlayerLives lives = StartLives(zFriendFlixUser.MaxLives, DateTime.MinValue);
			lives.LostLife();

			DateTime due;
			Assert.True(lives.hasTimerStarted(out due));
			Assert.Equal(zFriendFlixUser.MaxLives - 1, lives.lives);
			Assert.InRange((due - AppTime.Now).TotalSeconds, lives.addLifeTime - 5, lives.addLifeTime);
		}

		[Fact]
		public void InfiniteLivesKeepTheLivesFullUntilTheWindowEnds()
		{
			IPlayerLives lives = StartLives(0, AppTime.Now.AddMinutes(20));
			Assert.True(lives.outOfLives);

			lives.PurchaseInfiniteLives(AppTime.Now.AddHours(2));
			lives.LostLife();

			Assert.True(lives.HasPurchasedUnlimitedLives);
			Assert.False(lives.outOfLives);
			Assert.Equal(zFriendFlixUser.MaxLives, lives.lives);
			Assert.InRange(lives.InfiniteLivesTimeRemaining.TotalMinutes, 119, 120);

			// A window longer than a day is cut to a day.
			lives.PurchaseInfiniteLives(AppTime.Now.AddDays(3));
			Assert.InRange(lives.InfiniteLivesTimeRemaining.TotalHours, 23.9, 24);
		}
	}
}

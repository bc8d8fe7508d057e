using leash.core.network;
using leash.core.swrve;
using leash.game.progress;
using Xunit;

namespace Pets.Tests.User
{
	public class OrangeThroneTests
	{
		[Fact]
		public void TheEventLoadsItsLevelsFromTheServerAndCountsLevelsCarrotsAndTiers()
		{
			UserGame.Reset();
			UserGame.Server.PutFile("/pets/ot/1", "[0, 0]");
			Assert.True(UserGame.Start(typeof(IOrangeThroneSystem), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem)));
			IOrangeThroneSystem ot = UserGame.Get<IOrangeThroneSystem>();

			// The game server's answers give the server's time and the app config: the event in the level config is on now.
			UserGame.RunUntil(() => ot.EventLevels.Count == 2);
			Assert.True(leash.core.time.TimeManager.Instance.HasServerTime);
			Assert.Equal(1L, ot.CurrentEventID);
			Assert.NotEmpty(UserGame.Server.RequestsTo("/pets/ot/1"));
			Assert.Equal(2, ot.GetRewardTierCount());

			ot.OnEventMapRequested();
			ot.OnEventLevelStarted();
			ot.OnEventLevelComplete(4, false);
			Assert.Equal(1, ot.LevelsCompleted);
			Assert.Equal(4, ot.AccumulatedMoves);
			Assert.True(ot.IsAtFinalLevel);

			ot.OnEventLevelStarted();
			ot.OnEventLevelComplete(2, true, 12);
			Assert.True(ot.HasDefeatedSnowball);
			Assert.Equal(12, ot.AccumulatedCarrots);
			Assert.Equal(0, ot.GetIndexOfHighestCompletedRewardTier(ot.AccumulatedCarrots));
			Assert.Equal(13, ot.GetRemainingCarrotsNeededToCompleteEvent());
			Assert.True(ot.HasUncollectedRewards());

			ot.OnRewardTierCollected();
			ot.OnSnowballDefeatedRewardsCollected();
			Assert.False(ot.HasUncollectedRewards());
		}

		[Fact]
		public void LosingAnEventLevelSendsThePlayerBackToTheStartButKeepsTheCarrots()
		{
			UserGame.Reset();
			UserGame.Server.PutFile("/pets/ot/1", "[0, 0]");
			Assert.True(UserGame.Start(typeof(IOrangeThroneSystem), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem)));
			IOrangeThroneSystem ot = UserGame.Get<IOrangeThroneSystem>();
			UserGame.RunUntil(() => ot.EventLevels.Count == 2);
			ot.OnEventMapRequested();
			ot.OnEventLevelComplete(3, false);

			ot.OnEventLevelFailed(5);

			Assert.Equal(0, ot.LevelsCompleted);
			Assert.Equal(0, ot.AccumulatedMoves);
			Assert.Equal(5, ot.AccumulatedCarrots);
			Assert.Equal(MapEntryType.OnLose, ot.CurrentMapEntryType);
		}
	}
}

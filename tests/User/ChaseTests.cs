using com.ea.pets.model.proto;
using leash.core.network;
using leash.core.swrve;
using leash.game.chase;
using leash.game.progress;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	public class ChaseTests
	{
		[Fact]
		public void AChasePutsThreeTimedPrizesOnTheNextLevelsAndWinningOneGrantsIt()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IChaseManager), typeof(IPlayerProgressPostDLCInitialization), typeof(IPlayerLives), typeof(ISwrve), typeof(IGAEServiceSubsystem)));
			IChaseManager chase = UserGame.Get<IChaseManager>();
			IPlayerProgress progress = UserGame.Get<IPlayerProgress>();
			IPlayerLives lives = UserGame.Get<IPlayerLives>();

			// A new player is far below the chase's first level: no chase starts.
			chase.CheckForChaseStart();
			Assert.False(chase.IsChaseActive);

			// The debug menu starts one: its prizes sit on the furthest level and the two after it, with a time
			// limit for each from the levels' expected win rates and the time the player's lives take to come back.
			while (lives.lives > 0)
			{
				lives.LostLife();
			}
			UserGame.DebugMenuItem("Start Chase Event");
			Assert.True(chase.IsChaseActive);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(i, chase.GetChaseInfo(i).LevelIndex);
				Assert.Equal(ChaseObjectState.Active, chase.GetChaseInfo(i).State);
			}
			// Its dialog (UIChaseDialog) shows a row (UIChaseMessage) per prize with its time left; the player closes it.
			StandIn.RunFrames(1);
			UIChaseDialog started = Object.FindObjectOfType<UIChaseDialog>();
			Assert.True(started.m_ChaseObjects[1].m_TimerLabel.gameObject.activeSelf);
			Assert.True(Host.Program.Play("press " + Host.Program.PathOf(started.transform.Find("Close"))));
			UserGame.RunUntil(() => started == null);

			// The second level's prize is a life: winning the level grants it.
			int before = lives.lives;
			LevelRuntime second = progress.GetLevelFromOverallIndex(1);
			second.Score = 1600;
			second.Stars = 1;
			ZEventSystem.Raise(new ProgressRoundOverCalculated(second));
			UserGame.RunSeconds(0.2f);

			Assert.Equal(ChaseObjectState.Collected, chase.GetChaseInfo(1).State);
			Assert.Equal(before + 1, lives.lives);
			Assert.Null(chase.GetChaseInfoAtLevel(1));
			Assert.Equal(ChaseObjectState.Active, chase.GetChaseInfo(2).State);
		}

		// The first prize's time runs out (its time limit set to none), then the player wins the levels of the other two:
		// with no prize left to win the chase ends, and a new one can start.
		[Fact]
		public void AChaseEndsWhenItsLastPrizeIsWonAfterAnEarlierOneExpired()
		{
			UserGame.Reset();
			UserGame.EditAppConfig(c => c["chaseEventSettings"][0]["chaseObjects"][0]["timerMultiplier"] = 0);
			Assert.True(UserGame.Start(typeof(IChaseManager), typeof(IPlayerProgressPostDLCInitialization), typeof(IPlayerLives), typeof(ISwrve), typeof(IGAEServiceSubsystem)));
			IChaseManager chase = UserGame.Get<IChaseManager>();
			IPlayerProgress progress = UserGame.Get<IPlayerProgress>();
			IPlayerLives lives = UserGame.Get<IPlayerLives>();
			while (lives.lives > 0)
			{
				lives.LostLife();
			}
			UserGame.DebugMenuItem("Start Chase Event");
			UserGame.RunUntil(() => chase.GetChaseInfo(0).State == ChaseObjectState.Expired);

			for (int level = 1; level < 3; level++)
			{
				LevelRuntime won = progress.GetLevelFromOverallIndex(level);
				won.Score = 1600;
				won.Stars = 1;
				ZEventSystem.Raise(new ProgressRoundOverCalculated(won));
			}
			UserGame.RunUntil(() => !chase.IsChaseActive);
			UserGame.DebugMenuItem("Start Chase Event");
			Assert.True(chase.IsChaseActive);
		}
	}
}

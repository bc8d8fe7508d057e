using leash.core.network;
using leash.core.shutdown;
using leash.core.swrve;
using leash.game;
using leash.game.progress;
using Xunit;

namespace Pets.Tests.User
{
	public class RoundProgressTests
	{
		[Fact]
		public void TheRoundsScoreEarnsStarsAtTheLevelsStarScores()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IGameManager), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem), typeof(IShutdownHook)));
			UserGame.StartAchievements();
			IGameManager game = UserGame.Get<IGameManager>();
			game.SetSelected(UserGame.Get<IPlayerProgress>().GetLevelFromOverallIndex(0));
			int starsEarned = 0;
			ZEventSystem.EventDelegate<StarEarnedEvent> onStar = e => starsEarned = e.starCount;
			ZEventSystem.AddListener(onStar);

			PuzzleProgressEvent round = new PuzzleProgressEvent();
			round.AdjustScore(600);
			Assert.Equal(0, starsEarned);
			round.AdjustScore(900);
			ZEventSystem.RemoveListener(onStar);

			Assert.Equal(1500, round.score);
			Assert.Equal(1500, round.preRoundOverScore);
			Assert.Equal(1, starsEarned);
			Assert.Equal(1.5f, round.starLevel, 3);
		}
	}
}

using com.ea.pets.model.proto;
using leash.core.config;
using leash.core.network;
using leash.core.swrve;
using leash.game.progress;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	public class ProgressTests
	{
		private static IPlayerProgress StartProgress()
		{
			Assert.True(UserGame.Start(typeof(IPlayerProgress), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem)));
			return UserGame.Get<IPlayerProgress>();
		}

		// Records a won round the way Puzzle does once the round is over.
		private static void WinRound(IPlayerProgress progress, LevelRuntime level, int score)
		{
			level.Score = Mathf.Max(level.Score, score);
			level.Stars = Mathf.Max(level.Stars, (int)level.Metadata.CalculateStarLevel(score));
			progress.RoundHistory.AddWinToLevelIndex(level.OverallLevelIndex);
			progress.RoundHistory.AddRoundEntry(level.OverallLevelIndex + 1, level.ContainingChapter.ChapterIndex + 1, 0, true, score, level.Metadata.CalculateStarLevel(score), 0);
			ZEventSystem.Raise(new ProgressRoundOverCalculated(level));
		}

		[Fact]
		public void PlayerProgressUnlocksTheNextLevelKeepsTheBestResultAndRaisesUnlockLevels()
		{
			UserGame.Reset();
			IPlayerProgress progress = StartProgress();
			Assert.Equal(2, progress.Chapters.Count);
			Assert.Equal(23, progress.GetTotalLevelCount());
			LevelRuntime first = progress.GetFurthestUnlockedLevel();
			Assert.Equal(0, first.OverallLevelIndex);
			Assert.Equal(new[] { 1000, 2000, 3000 }, first.Metadata.StarScores);
			Assert.False(progress.GetLevelFromOverallIndex(1).IsUnlocked());

			int unlocks = 0;
			ZEventSystem.EventDelegate<UnlockLevelsEvent> onUnlock = e => unlocks++;
			ZEventSystem.AddListener(onUnlock);
			WinRound(progress, first, 2500);
			WinRound(progress, first, 1200);
			ZEventSystem.RemoveListener(onUnlock);

			Assert.Equal(1, unlocks);
			Assert.Equal(1, progress.GetFurthestUnlockedLevel().OverallLevelIndex);
			Assert.True(progress.GetLevelFromOverallIndex(1).IsUnlocked());
			Assert.Equal(2500, first.Score);
			Assert.Equal(2, progress.GetTotalStarCount());
			Assert.Equal(0, progress.GetLastCompletedLevelIndex());
			Assert.Equal(2, progress.RoundHistory.GetWinningStreak());

			// The progress is part of the saved profile: the next start has it.
			zCurrentUser.instance.SaveLocalPlayerState();
			UserGame.Reset(true);
			progress = StartProgress();
			Assert.Equal(2500, progress.GetLevelFromOverallIndex(0).Score);
			Assert.Equal(1, progress.GetFurthestUnlockedLevel().OverallLevelIndex);
		}

		[Fact]
		public void SimulatedProgressReachesTheEndOfTheContentAndClearingItStartsOver()
		{
			UserGame.Reset();
			IPlayerProgress progress = StartProgress();

			progress.SimulateLevelProgressUpToIndex(23);
			Assert.Equal(22, progress.GetFurthestUnlockedLevel().OverallLevelIndex);
			Assert.Equal(1, progress.GetLevelFromOverallIndex(22).Stars);
			Assert.Equal(23, progress.GetTotalStarCount());
			Assert.Null(progress.GetLevelFromOverallIndex(23));
			Assert.Equal(20, progress.GetLevelFromChapterIndex(5, 7, true).OverallLevelIndex);

			progress.ClearPersistentData();
			Assert.Equal(0, progress.GetFurthestUnlockedLevel().OverallLevelIndex);
			Assert.Null(progress.GetLastCompletedLevel());
		}

		[Fact]
		public void HiddenLevelsAreNotAvailableUntilShown()
		{
			// The app config from the server hides the last level.
			UserGame.Reset();
			UserGame.EditAppConfig(c => c["gameConfigOverrides"] = new JObject { ["HideLastNLevels"] = 1 });
			IPlayerProgress progress = StartProgress();
			IGameConfigManager config = UserGame.Get<IGameConfigManager>();
			UserGame.RunUntil(() => config.GetValue<int>("HideLastNLevels", 0) == 1);
			Assert.True(progress.Reinitialize());	// as GameManager does once the config is in

			Assert.Equal(22, progress.GetTotalAvailableLevelCount());
			Assert.Null(progress.GetLevelFromOverallIndex(22));

			progress.ShowHiddenLevels();
			Assert.Equal(23, progress.GetTotalAvailableLevelCount());
			Assert.NotNull(progress.GetLevelFromOverallIndex(22));
		}

		[Fact]
		public void MergedSavesKeepTheBetterResultOfEachLevel()
		{
			PlayerProgressSaveData a = new PlayerProgressSaveData();
			a.Chapters.Add(new ChapterSaveData());
			a.Chapters[0].Levels.Add(new LevelSaveData { Scores = 3000, Stars = 3 });
			a.Chapters[0].Levels.Add(new LevelSaveData { Scores = 0, Stars = 0 });
			PlayerProgressSaveData b = new PlayerProgressSaveData();
			b.Chapters.Add(new ChapterSaveData { GatePassed = true });
			b.Chapters[0].Levels.Add(new LevelSaveData { Scores = 1000, Stars = 1 });
			b.Chapters[0].Levels.Add(new LevelSaveData { Scores = 1600, Stars = 1 });

			PlayerProgressSaveData merged = PlayerProgressTools.MergePlayerProgress(a, b);

			Assert.Equal(3000, merged.Chapters[0].Levels[0].Scores);
			Assert.Equal(3, merged.Chapters[0].Levels[0].Stars);
			Assert.Equal(1600, merged.Chapters[0].Levels[1].Scores);
			Assert.True(merged.Chapters[0].GatePassed);
			Assert.Same(a, PlayerProgressTools.MergePlayerProgress(a, null));
		}

		[Fact]
		public void AnOlderSavesScoresBecomeTheChaptersProgress()
		{
			UserGame.Reset();
			PlayerStateDTO state = new PlayerStateDTO();
			state.LevelHighScores.AddRange(new[] { 1500, 2100 });
			state.LevelStarCounts.AddRange(new[] { 1, 2 });
			UserGame.SaveProfile(state);

			IPlayerProgress progress = StartProgress();

			Assert.Equal(1500, progress.GetLevelFromOverallIndex(0).Score);
			Assert.Equal(2, progress.GetLevelFromOverallIndex(1).Stars);
			Assert.Equal(2, progress.GetFurthestUnlockedLevel().OverallLevelIndex);
		}
	}
}

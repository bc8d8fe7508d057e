using System;
using com.ea.pets.model.proto;
using leash.core.network;
using leash.core.swrve;
using leash.core.time;
using leash.game.progress;
using Xunit;

namespace Pets.Tests.User
{
	public class ViralGateTests
	{
		private static IPlayerProgress StartProgress()
		{
			Assert.True(UserGame.Start(typeof(IPlayerProgress), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve),
				typeof(IGAEServiceSubsystem), UserGame.GameType("leash.core.time.ITimerManager")));
			return UserGame.Get<IPlayerProgress>();
		}

		[Fact]
		public void FinishingTheChapterStartsTheGateTimerAndWinningItsQuestOpensTheGate()
		{
			UserGame.Reset();
			IPlayerProgress progress = StartProgress();
			ChapterRuntime chapter = progress.Chapters[0];
			Assert.True(chapter.HasViralGate);

			// The chapter's last level is won: Puzzle starts the gate's timer.
			progress.SimulateLevelProgressUpToIndex(3);
			chapter.StartGateTimerIfNeeded();

			Assert.Same(chapter, progress.GetCurrentActiveViralGateChapter());
			Assert.InRange((chapter.GateCompletionTime - AppTime.Now).TotalHours, 23.9, 24);
			Assert.Equal(2, progress.GetFurthestUnlockedLevel().OverallLevelIndex);

			// The gate's quest level is won.
			int unlocks = 0;
			ZEventSystem.EventDelegate<UnlockLevelsEvent> onUnlock = e => unlocks++;
			ZEventSystem.AddListener(onUnlock);
			chapter.ChallengeLevels[0].Score = 2600;
			chapter.UpdateGateState();
			ZEventSystem.RemoveListener(onUnlock);

			Assert.True(chapter.GatePassed);
			Assert.Equal(1, unlocks);
			Assert.Null(progress.GetCurrentActiveViralGateChapter());
		}

		[Fact]
		public void AGateWhoseTimerRanOutWhileAwayIsOpenAtStart()
		{
			UserGame.Reset();
			PlayerStateDTO state = new PlayerStateDTO();
			state.PlayerProgress = new PlayerProgressSaveData();
			ChapterSaveData chapter = new ChapterSaveData { GateCompletionTime = AppTime.Now.AddMinutes(-5).Ticks };
			for (int i = 0; i < 3; i++)
			{
				chapter.Levels.Add(new LevelSaveData { Scores = 1000, Stars = 1 });
			}
			state.PlayerProgress.Chapters.Add(chapter);
			UserGame.SaveProfile(state);

			IPlayerProgress progress = StartProgress();

			Assert.True(progress.Chapters[0].GatePassed);
			Assert.Null(progress.GetCurrentActiveViralGateChapter());
		}
	}
}

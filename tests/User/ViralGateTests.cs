using System;
using com.ea.pets.model.proto;
using leash.core.network;
using leash.core.swrve;
using leash.core.time;
using leash.game.progress;
using leash.game.ui;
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

		// On the saga map, the gate's node after the chapter's last level (a returning player who won all three) opens
		// its popup (ViralGatePopup), which starts the gate's timer and prices the bypass by the hours left; Bypass buys
		// the gate open with coins.
		[Fact]
		public void ThePopupOfAClosedGateSellsItsBypassForCoins()
		{
			UserGame.StartOnTheMap(() =>
			{
				PlayerStateDTO state = new PlayerStateDTO();
				state.PlayerProgress = new PlayerProgressSaveData();
				ChapterSaveData saved = new ChapterSaveData();
				for (int i = 0; i < 3; i++)
				{
					saved.Levels.Add(new LevelSaveData { Scores = 1000, Stars = 1 });
				}
				state.PlayerProgress.Chapters.Add(saved);
				UserGame.SaveProfile(state);
			});
			IPlayerProgress progress = UserGame.Get<IPlayerProgress>();
			ChapterRuntime chapter = progress.Chapters[0];
			UserGame.Server.SetWalletBalance(Authentication.Session.UserID, 200);

			// What the gate's node does when tapped (the shipped map of one chapter ends at an end gate before it).
			UIManager.Get.GoLevel(chapter.LastLevel, true, true);
			UserGame.RunUntil(() => UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.ViralPopup));
			UnityEngine.StandIn.RunFrames(10);
			ViralGatePopup popup = UnityEngine.Object.FindObjectOfType<ViralGatePopup>();
			Assert.True(popup.m_IncompleteRoot.activeSelf);
			Assert.Same(chapter, progress.GetCurrentActiveViralGateChapter());
			Assert.Contains("120", popup.m_CostToBypass.GetComponent<leash.core.localization.ui.TMPro_LocalizedLabel>().text);

			Assert.True(Host.Program.Play("press " + Host.Program.PathOf(popup.m_BypassButton.transform)));
			UserGame.RunUntil(() => chapter.GatePassed);

			Assert.Equal(80, UserGame.Server.WalletBalance(Authentication.Session.UserID));
			Assert.Null(progress.GetCurrentActiveViralGateChapter());
			UserGame.RunUntil(() => popup == null);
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

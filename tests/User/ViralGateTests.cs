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
			progress.SimulateLevelProgressUpToIndex(13);
			chapter.StartGateTimerIfNeeded();

			Assert.Same(chapter, progress.GetCurrentActiveViralGateChapter());
			Assert.InRange((chapter.GateCompletionTime - AppTime.Now).TotalHours, 23.9, 24);
			Assert.Equal(12, progress.GetFurthestUnlockedLevel().OverallLevelIndex);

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

			// The gate's timer then fires (24 hours on, past AppTime's reach): the gate is not completed again.
			ZEventSystem.AddListener(onUnlock);
			chapter.HandleCountdownComplete();
			ZEventSystem.RemoveListener(onUnlock);
			Assert.Equal(1, unlocks);
		}

		// The gate's popup (ViralGatePopup) starts the gate's timer and prices the bypass by the hours left; Bypass buys
		// the gate open with coins.
		[Fact]
		public void ThePopupOfAClosedGateSellsItsBypassForCoins()
		{
			ViralGatePopup popup = OpenTheClosedGatesPopup();
			IPlayerProgress progress = UserGame.Get<IPlayerProgress>();
			ChapterRuntime chapter = progress.Chapters[0];
			UserGame.Server.SetWalletBalance(Authentication.Session.UserID, 200);
			Assert.True(popup.m_IncompleteRoot.activeSelf);
			Assert.Same(chapter, progress.GetCurrentActiveViralGateChapter());
			Assert.Contains("120", popup.m_CostToBypass.GetComponent<leash.core.localization.ui.TMPro_LocalizedLabel>().text);

			Assert.True(Host.Program.Play("press " + Host.Program.PathOf(popup.m_BypassButton.transform)));
			UserGame.RunUntil(() => chapter.GatePassed);

			Assert.Equal(80, UserGame.Server.WalletBalance(Authentication.Session.UserID));
			Assert.Null(progress.GetCurrentActiveViralGateChapter());
			UserGame.RunUntil(() => popup == null);
		}

		// Not connected to Facebook, the gate's Facebook button queues a prompt to connect (shown once the gate's popup is
		// closed); Connect logs in.
		[Fact]
		public void TheClosedGatesFacebookButtonConnectsToFacebook()
		{
			ViralGatePopup popup = OpenTheClosedGatesPopup();
			Assert.True(Host.Program.Play("press " + Host.Program.PathOf(popup.m_IncompleteRoot.transform) + "/Facebook"));
			Assert.True(Host.Program.Play("press UIGlobal/DialogParent/ViralPopup(Clone)/Close"));	// the prompt waits its turn
			string connect = "UIGlobal/DialogParent/SmallTwoButtonDialog(Clone)/Choices/Choice0";
			Puzzle.PuzzleBoard.WaitForButton(connect);
			Assert.True(Host.Program.Play("press " + connect));

			UserGame.RunUntil(() => Facebook.Unity.FB.IsLoggedIn);
		}

		// ViralGatePopupChoice, a quest's choice on the gate's popup: choosing it selects that quest level of the chapter
		// and opens its pre-round popup (UIManager.TryQuest), whose Play plays it. (No prefab of the host holds a choice:
		// the test puts one on the popup.)
		[Fact]
		public void ChoosingAQuestOnTheGatesPopupPlaysThatQuestLevel()
		{
			ViralGatePopup popup = OpenTheClosedGatesPopup();
			ChapterRuntime chapter = UserGame.Get<IPlayerProgress>().Chapters[0];
			PuzzleRoundStartEvent round = null;
			ZEventSystem.EventDelegate<PuzzleRoundStartEvent> onRound = e => round = e;
			ZEventSystem.AddListener(onRound);
			ViralGatePopupChoice choice = Host.Prefabs.Child(popup.m_IncompleteRoot, "Quest1").AddComponent<ViralGatePopupChoice>();
			choice.m_CharacterImage = choice.gameObject.AddComponent<UnityEngine.UI.Image>();
			choice.Initialize(chapter.LastLevel.OverallLevelIndex, 0, true);

			choice.StartQuest();

			UserGame.RunUntil(() => UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.PreRoundPopup));
			UnityEngine.StandIn.RunFrames(10);
			Assert.True(Host.Program.Play("press UIGlobal/StackedDialogParent/PreRoundPopup(Clone)/Play"));
			UserGame.RunUntil(() => round != null);
			ZEventSystem.RemoveListener(onRound);

			Assert.Equal("Quest_001", round.puzzleLevel.name);	// the chapter's quest level (Levels/Quest_001)
		}

		// On the saga map, a returning player who won the chapter's levels; what the gate's node does when tapped (the
		// shipped map of one chapter ends at an end gate before it) opens the gate's popup.
		private static ViralGatePopup OpenTheClosedGatesPopup()
		{
			UserGame.StartOnTheMap(() =>
			{
				PlayerStateDTO state = new PlayerStateDTO();
				state.PlayerProgress = new PlayerProgressSaveData();
				ChapterSaveData saved = new ChapterSaveData();
				for (int i = 0; i < 13; i++)
				{
					saved.Levels.Add(new LevelSaveData { Scores = 1000, Stars = 1 });
				}
				state.PlayerProgress.Chapters.Add(saved);
				UserGame.SaveProfile(state);
			});
			UIManager.Get.GoLevel(UserGame.Get<IPlayerProgress>().Chapters[0].LastLevel, true, true);
			UserGame.RunUntil(() => UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.ViralPopup));
			UnityEngine.StandIn.RunFrames(10);
			return UnityEngine.Object.FindObjectOfType<ViralGatePopup>();
		}

		[Fact]
		public void AGateWhoseTimerRanOutWhileAwayIsOpenAtStart()
		{
			UserGame.Reset();
			PlayerStateDTO state = new PlayerStateDTO();
			state.PlayerProgress = new PlayerProgressSaveData();
			ChapterSaveData chapter = new ChapterSaveData { GateCompletionTime = AppTime.Now.AddMinutes(-5).Ticks };
			for (int i = 0; i < 13; i++)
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

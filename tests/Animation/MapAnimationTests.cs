using System;
using System.IO;
using System.Linq;
using Host;
using leash.core.subsystems;
using leash.game;
using leash.game.progress;
using leash.game.ui;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Animation
{
	// The map's animated jobs from the start in the host: Max's walk (his animator's run states and their trackers), the
	// tutorial it leads to, and the level unlock sequence (the won level's node presents its stars, which plays the map's
	// unlock clip, whose events unlock the next node and end the sequence).
	public class MapAnimationTests
	{
		private const string kPreRound = "UIGlobal/DialogParent/PreRoundPopup(Clone)";
		private const string kNotifications = "UIGlobal/DialogParent/SmallTwoButtonDialog(Clone)/Choices/Choice0";
		private const string kNode = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";

		[Fact]
		public void ANewPlayersFirstMapVisitWalksMaxToLevelOneShowsTheTutorialAndItsPlayEndsIt()
		{
			Start();
			TestEngine.RunUntil(() => SagaMap.Get != null && UnityEngine.Object.FindObjectOfType<UISimpleDialog>() != null, 30);	// the tutorial's dialog, once Max is there

			Relationship max = Relationship.Instance;
			Assert.False(max.IsWalkingToTarget);
			Assert.Equal(SagaMap.Get.GetLevelPosition(0).x, max.GetApparentXPosition(), 3);
			Assert.False(SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().GetHudIsClickable());
			Press(kNode);
			Press(kPreRound + "/Play");
			Assert.True(zCurrentUser.instance.getBool("HasSeenLevel1FTUE", false, UserDataStore.LocalAndServer));
			Assert.False(SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().isInFTUE());
		}

		[Fact]
		public void AfterLevelOneIsWonTheUnlockSequenceUnlocksLevelTwoOpensItsPopupByItselfAndTheHudTakesPresses()
		{
			Start();
			PlayLines(l => l.StartsWith("# The map"), "wait 150");	// level 1 won, and Next on its post-round popup
			TestEngine.RunUntil(() => SagaMap.Get != null && SagaMap.Get.LevelUnlockInProgress, 30);
			TestEngine.RunUntil(() => !SagaMap.Get.LevelUnlockInProgress && Shows(kPreRound + "/Play"), 30);
			Assert.Same(SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetLevelFromOverallIndex(1), SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime);
			Assert.Equal(new[] { MapNode.eState.unlocked, MapNode.eState.active, MapNode.eState.locked }, SagaMap.Get.GetComponentsInChildren<MapNode>().Take(3).Select(n => n.CurrentState));
			Press(kPreRound + "/Close");
			Press("UIGlobal/HUDCanvas/MapHUD(Clone)/MetaMap");
			TestEngine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Metamap>() != null, 30);
		}

		// From level 1 (the credit claimed on the first map visit): each level won and Next pressed, the unlock sequence runs, the
		// next level's pre-round popup opens by itself and its Play starts that level's round; level 2 takes every move up to
		// its win, and level 3's round takes a move.
		[Fact]
		public void AfterLevelTwoIsWonTheUnlockSequenceOpensLevelThreesPopupAndLevelThreeIsPlayed()
		{
			using (PuzzleBoard board = PuzzleBoard.Start())
			{
				Pets.Tests.User.UserGame.HasPlayedFetch();	// Max's daily ball, past level 2, does not hold up level 3's popup
				for (int level = 1; level <= 2; level++)
				{
					board.Puzzle = global::Puzzle.get;
					PlayTheRoundOut(board);
					Assert.True(board.Puzzle.progressEvent.goalAchieved);	// every move taken (a refilled spot's match is hit, its pieces stay selectable)
					Press("UIGlobal/DialogParent/PostRoundPopup(Clone)/Next");
					TestEngine.RunUntil(() => SagaMap.Get != null && SagaMap.Get.LevelUnlockInProgress, 30);
					TestEngine.RunUntil(() => !SagaMap.Get.LevelUnlockInProgress && (Shows(kPreRound + "/Play") || Shows(kNotifications)), 30);
					if (Shows(kNotifications))
					{
						Press(kNotifications);	// the notifications prompt (the second win's surface moment) answered first
					}
					TestEngine.RunUntil(() => Shows(kPreRound + "/Play"), 30);
					Assert.Equal(level, SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.OverallLevelIndex);
					Press(kPreRound + "/Play");
					TestEngine.RunUntil(() => board.Raised<PuzzleRoundStartEvent>().Count == level + 1, 30);
					TestEngine.RunUntil(() => board.Raised<PuzzlePresentationEvent>().Count(e => e.type == PuzzlePresentationEvent.types.IntroComplete) == level + 1, 30);
				}
				board.Puzzle = global::Puzzle.get;
				board.PlayAMatch();
				TestEngine.RunUntil(() => board.Puzzle.movesEvent.movesLeft == 2, 30);	// level 3's three moves, one played
			}
		}

		// The round's matches, each move and its cascades waited for, until the round is over (or twenty moves).
		private static void PlayTheRoundOut(PuzzleBoard board)
		{
			for (int i = 0; i < 20 && !board.Puzzle.roundOver; i++)
			{
				board.PlayAMatch();
				board.WaitForTheMove(30);
			}
		}

		// A new player on a new device starts the game as the host does and passes the title (host/level1.txt's lines up to the map).
		private static void Start()
		{
			TestEngine.Fresh();
			StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			PlayLines(l => true, "# The map: tap level 1's node, then Play on its pre-round popup.");
		}

		// host/level1.txt's lines from the first that `from` takes up to the line given, each waiting for what it acts on.
		private static void PlayLines(Func<string, bool> from, string until)
		{
			bool roundStarted = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => roundStarted |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			foreach (string line in File.ReadLines(Path.Combine(Path.GetDirectoryName(StandIn.ResourcesPath), "host/level1.txt")).SkipWhile(l => !from(l)))
			{
				string[] words = line.Split(' ');
				if (line == until)
				{
					return;
				}
				if (words[0] == "press" || words[0] == "slide")
				{
					TestEngine.RunUntil(() => Shows(words[1]), 30);
				}
				else if (words[0] == "drag" && !roundStarted)
				{
					TestEngine.RunUntil(() => roundStarted, 30);
				}
				Assert.True(Program.Play(line.Trim()));
			}
		}

		// Whether the button or slider at the path shows and takes input.
		private static bool Shows(string path)
		{
			return Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == path)
				|| UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(s => s.isActiveAndEnabled && Program.PathOf(s.transform) == path);
		}

		// Presses the button once it shows, and a moment after (a player cannot press it on the frame it appears).
		private static void Press(string path)
		{
			TestEngine.RunUntil(() => Shows(path), 30);
			Assert.True(Program.Play("wait 10"));
			Assert.True(Program.Play("press " + path));
		}
	}
}

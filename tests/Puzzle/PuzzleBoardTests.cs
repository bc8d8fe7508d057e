using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.ea.pets.model.proto;
using Host;
using leash.core.subsystems;
using leash.game;
using leash.game.logging;
using leash.game.powerups;
using leash.game.progress;
using leash.game.puzzle;
using leash.game.resourcemanager;
using leash.game.state;
using leash.game.ui;
using leash.game.usermanager;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Puzzle
{
	// The puzzle state as the game reaches it: the game started as the host starts it (the start scene, GameStartup and
	// the subsystems it registers), the test set-up's start state the map, then level 1's node on the map and Play on its
	// pre-round popup, which requests the puzzle state; the state loads pfr_puzzle (the Puzzle under it) and plays the
	// selected level under the frame loop.
	internal sealed class PuzzleBoard : IDisposable
	{
		public global::Puzzle Puzzle;
		public LevelRuntime Level;
		public IPlayerLives Lives;
		public ICurrentUser User;
		public int LivesBeforeTheRound;
		public readonly List<ZGameEvent> Events = new List<ZGameEvent>();
		public readonly List<string> Errors = new List<string>();
		private readonly List<Action> m_Unlisten = new List<Action>();
		private const string kPreRoundPlay = "UIGlobal/DialogParent/PreRoundPopup(Clone)/Play";
		public const string kClaim = "UIGlobal/DialogParent/CreditConfirm(Clone)/Claim";

		// levelGuid: the level the map selects (level 1, the player's furthest, unless another is named).
		// onTheMap runs before the level's node is pressed, onThePopup before Play on its pre-round popup.
		// startupLevel: the tester's start instead (`-startuplevel N`): the levels before it played, its round entered at once,
		// unless a node is named: then the map shows and that node is pressed instead of level 1's.
		public static PuzzleBoard Start(string levelGuid = "level-001", Action onTheMap = null, Action onThePopup = null, int startupLevel = 0, string node = null)
		{
			PuzzleBoard board = new PuzzleBoard();
			TestEngine.Fresh();	// with the ZProcessor, the Resources folder and a data folder of its own
			Application.logMessageReceived += board.OnLog;
			board.Listen<PuzzleRoundStartEvent>();
			board.Listen<PuzzleRoundOverEvent>();
			board.Listen<PuzzleMoveCompleteEvent>();
			board.Listen<PuzzleMovesEvent>();
			board.Listen<PuzzleProgressEvent>();
			board.Listen<PuzzleOutOfMovesEvent>();
			board.Listen<GameRequestStateEvent>();
			board.Listen<CancelPowerupEvent>();
			board.Listen<SaveCompletedEvent>();
			board.Listen<PuzzlePresentationEvent>();

			if (startupLevel > 0)
			{
				TestEngine.CommandLine("-startuplevel", startupLevel.ToString());
			}
			if (startupLevel > 0 && node == null)
			{
				onTheMap?.Invoke();	// here, before the start scene is built
				return board.Play(null);
			}
			StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			StandIn.RunFrames(1);
			TestSetup.get.m_StartupStageIndex = eStates.map;
			// The shipped login promotion's credit, given on the first map visit, claimed; then the node (level 1's, the
			// first on the map, unless another is named), and Play on its pre-round popup.
			WaitForButton(kClaim);
			Assert.True(Program.Play("press " + kClaim));
			node = node ?? "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";
			WaitForButton(node);
			onTheMap?.Invoke();
			Assert.True(Program.Play("press " + node));
			WaitForButton(kPreRoundPlay);
			onThePopup?.Invoke();

			IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
			if (levelGuid != game.SelectedLevelRuntime.Tuning.LevelReference.GUID)
			{
				// A level of the test's own (its data in Resources/), selected as the map selects a level.
				LevelRuntime level = new LevelRuntime();
				PuzzleLevelConfig.LevelData data = (PuzzleLevelConfig.LevelData)Activator.CreateInstance(typeof(PuzzleLevelConfig.LevelData), true);
				data.LevelReference = new WeakAssetReference(levelGuid, levelGuid);
				data.FtuePopupPrefab = new WeakAssetReference(string.Empty, string.Empty);
				level.Build(data, null, 0, 0, 0, true, false, false, false);
				level.InitializePersistentData(new LevelSaveData());
				level.BuildMetadata();
				game.SetSelected(level);
			}
			board.Level = game.SelectedLevelRuntime;
			board.Lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
			board.User = SubsystemContainerSingleton<GameSystems>.Get<IUserManager>().currentUser;
			board.LivesBeforeTheRound = board.Lives.lives;
			board.Errors.Clear();	// those of the title and the map are not the board's
			return board.Play(kPreRoundPlay);
		}

		// Presses Play (or, at the tester's start, builds the start scene), and waits until the board takes input.
		private PuzzleBoard Play(string play)
		{
			PuzzleBoard board = this;
			if (play != null)
			{
				Assert.True(Program.Play("press " + play));
			}
			else
			{
				StartScene.Prepare(StandIn.DataPath);
				UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			}
			RunUntil(() => board.Raised<PuzzleRoundStartEvent>().Count > 0);
			board.Puzzle = global::Puzzle.get;
			board.Level = board.Level ?? SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime;
			board.Lives = board.Lives ?? SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
			RunUntil(() => board.Raised<PuzzlePresentationEvent>().Any(e => e.type == PuzzlePresentationEvent.types.IntroComplete));	// the goal's banner gone, the board takes input
			return board;
		}

		// Until the button shows, and a moment more (a player cannot press it on the frame it appears).
		public static void WaitForButton(string path)
		{
			RunUntil(() => Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == path));
			StandIn.RunFrames(10);
		}

		// Runs the frame loop until the condition holds (the game's own waits are on network answers too).
		public static void RunUntil(Func<bool> condition)
		{
			TestEngine.RunUntil(condition);
		}

		// Until the move under way and its cascades are resolved (the puzzle no longer finishing a move).
		public void WaitForTheMove(int seconds = 20)
		{
			TestEngine.RunUntil(() => !(bool)s_FinishingMove.GetValue(Puzzle), seconds);
		}

		private static readonly FieldInfo s_FinishingMove = typeof(global::Puzzle).GetField("m_bFinishingMove", BindingFlags.Instance | BindingFlags.NonPublic);

		// Records the events of type T from now on (Raised<T>), until the board is disposed.
		public void Listen<T>() where T : ZGameEvent
		{
			ZEventSystem.EventDelegate<T> listener = e => Events.Add(e);
			ZEventSystem.AddListener(listener);
			m_Unlisten.Add(() => ZEventSystem.RemoveListener(listener));
		}

		private void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception || type == LogType.Error)
			{
				Errors.Add(condition + "\n" + stackTrace);
			}
		}

		// The errors and exceptions the board logged, save those of the messages with no receiver and of the game's
		// global singletons' root (zSingleton parents GlobalRoot under itself when the IAP recovery first builds it).
		public List<string> BoardErrors()
		{
			return Errors.Where(e => !e.Contains("has no receiver") && !e.Contains("a child of itself")).ToList();
		}

		// Lays the board out from rows of piece numbers (top row first): the pieces the level's fill would make, but for
		// the spots a viper holds.
		public void Lay(params string[] rows)
		{
			for (int row = 0; row < rows.Length; row++)
			{
				for (int col = 0; col < rows[row].Length; col++)
				{
					BoardSpot bs = Puzzle.GetBoardSpot(col, row);
					if (!bs.m_Viper)
					{
						GameObject prefab = Resources.Load<GameObject>("Puzzle/Pieces/P" + rows[row][col]);
						Puzzle.ReplacePiece(bs, prefab.GetComponent<PuzzlePiece>());
					}
				}
			}
			Puzzle.StartCoroutine(Puzzle.MatchThree_crBuildPotentialMoves());
			StandIn.RunFrames(2);
		}

		// The puzzle leaves the scene as the game unloads it (OnDisable finalizes the round), then the subsystems shut down.
		public void Dispose()
		{
			if (Puzzle != null)
			{
				UnityEngine.Object.DestroyImmediate(Puzzle.gameObject);
			}
			foreach (Action unlisten in m_Unlisten)
			{
				unlisten();
			}
			Application.logMessageReceived -= OnLog;
			GameSystems.Instance.Shutdown();
			Singleton.DestroySingletons();
			ZEventSystem.Shutdown();
			DebugMenu.Shutdown();
		}

		public List<T> Raised<T>() where T : ZGameEvent
		{
			return Events.OfType<T>().ToList();
		}

		// The player swipes the first piece of a move that makes a match towards the other.
		public void PlayAMatch()
		{
			MatchThree.CBoardAnalyzer.CPotentialMatch move = Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0);
			Swipe(move.m_crFrom, move.m_crTo);
		}

		// The player's finger on the device: pressed on the first piece, dragged onto the other, lifted.
		public void Swipe(CRPair crFrom, CRPair crTo)
		{
			Swipe(ScreenOf(crFrom), ScreenOf(crTo));
		}

		public void Swipe(Vector2 vFrom, Vector2 vTo)
		{
			Input.StandInTouch(0, TouchPhase.Began, vFrom);
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Moved, Vector2.Lerp(vFrom, vTo, 0.5f));
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Moved, vTo);
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Ended, vTo);
			StandIn.RunFrames(200);
			Input.StandInReset();
		}

		public void Tap(CRPair cr)
		{
			Vector2 v = ScreenOf(cr);
			Input.StandInTouch(0, TouchPhase.Began, v);
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Ended, v);
			StandIn.RunFrames(2);
			Input.StandInReset();
		}

		// Where the board spot is on the screen, through the scene camera.
		public Vector2 ScreenOf(CRPair cr)
		{
			Vector3 vWorld = Puzzle.transform.TransformPoint(Puzzle.GetBoardSpot(cr).localPosition);
			return ZEnvironment.get.m_SceneCamera.WorldToScreenPoint(vWorld);
		}

		// The hammer of the game's powerup inventory, given nCount of them, and its button on the HUD (UIGameHUD fills a
		// slot per in-round powerup). The hammer unlocks at a level past the levels the game ships: here the player has
		// reached it.
		public UIPowerupButton HammerButton(int nCount, out PowerupInventoryItem hammer)
		{
			hammer = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().powerupInventory.getInv("#Powerup_Friend_Title");
			hammer.getPowerup.m_InGameUnlockLevel = 1;
			hammer.gifted(nCount, "test");	// the inventory's change shows on the HUD
			return UIGameHUD.get.PowerupMap[hammer.getID].GetComponent<UIPowerupButton>();
		}

		public Dictionary<BoardSpot, PuzzlePiece> Pieces()
		{
			return Puzzle.board.ToDictionary(bs => bs, bs => bs.puzzlePiece);
		}

		public bool HasMatch()
		{
			MatchThree.CBoardAnalyzer analyzer = Puzzle.MatchThree_GetBoardAnalyzer();
			MatchThree.CBoardAnalyzer.CSimpleBoard simpleBoard = Puzzle.MatchThree_GetSimpleBoard();
			simpleBoard.Fill(Puzzle);
			analyzer.BuildInitialBoard(simpleBoard, true);
			return analyzer.CalcHasMatches(simpleBoard);
		}

		public int PiecesOnTheirSpots()
		{
			return Puzzle.board.Count(bs => bs.puzzlePiece != null && bs.puzzlePiece.boardSpot == bs && !bs.puzzlePiece.IsDying);
		}
	}

	public class PuzzleBoardTests
	{
		private const string kOutOfMovesQuit = "UIGlobal/DialogParent/OutOfMoves(Clone)/Quit";
		private const string kHud = "UIGlobal/HUDCanvas/GameHUD(Clone)";
		private const string kHudPause = kHud + "/Pause";
		private const string kPauseMenu = "UIGlobal/DialogParent/PauseMenu(Clone)";
		private const string kQuitConfirm = "UIGlobal/DialogParent/PauseQuitConfirm(Clone)";
		private const string kHammer = "UIGlobal/HUDCanvas/GameHUD(Clone)/Powerup0/UIPowerup(Clone)";	// the HUD's first slot

		[Fact]
		public void TheSelectedLevelLoadsWithItsPieceSetsAndFillers()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PuzzleLevelData data = board.Puzzle.puzzleLevelData;

			Assert.Same(board.Level, data.LevelRuntime);
			Assert.Equal(5, data.rows);
			Assert.Equal(5, data.columns);
			Assert.Equal(1000, data.scoreGoal);
			Assert.Equal(4, data.GetMapPieceSetData(new CRPair(0, 0)).matchingTypePrefabs.Count);
			Assert.NotNull(data.defaultFiller);
		}

		[Fact]
		public void TheRoundStartsTakingALifeAndSaving()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			Assert.Single(board.Raised<PuzzleRoundStartEvent>());
			Assert.Equal("pfr_puzzle(Clone)", board.Puzzle.transform.parent.name);
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(board.LivesBeforeTheRound - 1, board.Lives.lives);
			Assert.Contains(board.Events.SkipWhile(e => !(e is PuzzleRoundStartEvent)), e => e is SaveCompletedEvent);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void TheBoardHasASpotAndACellPerCellFilledWithoutAMatch()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			Assert.Equal(25, board.Puzzle.board.Count);
			Assert.Equal(25, board.Puzzle.boardCells.Count(c => c != null));
			Assert.Equal(25, board.Puzzle.board.Select(bs => bs.localPosition).Distinct().Count());
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.False(board.HasMatch());
			Assert.NotEmpty(board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches());
		}

		[Fact]
		public void ASwapThatMatchesHitsTheMatchRefillsTheBoardAndSpendsAMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			MatchThree.CBoardAnalyzer.CPotentialMatch move = board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0);
			List<PuzzlePiece> swapped = new List<PuzzlePiece> { board.Puzzle.GetPiece(move.m_crFrom), board.Puzzle.GetPiece(move.m_crTo) };

			board.Swipe(move.m_crFrom, move.m_crTo);

			Assert.Contains(swapped, pp => pp == null || pp.IsDying);	// the one of the two that the match took
			PuzzleMoveCompleteEvent complete = Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.True(complete.chainQualified);
			Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.False(board.HasMatch());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AnIdleBoardHintsAMoveAndABoardWithoutMovesIsShuffled()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			StandIn.RunFrames(200);
			List<PuzzlePiece> hint = (List<PuzzlePiece>)typeof(global::Puzzle).GetField("hintChain", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board.Puzzle);
			Assert.Equal(2, hint.Count);

			// Pieces laid out so that no swap makes a match.
			board.Lay("12341", "34123", "12341", "34123", "12341");
			MatchThree.CBoardAnalyzer analyzer = board.Puzzle.MatchThree_GetBoardAnalyzer();
			Assert.Empty(analyzer.GetPotentialMatches());
			StandIn.RunFrames(300);

			Assert.NotEmpty(analyzer.GetPotentialMatches());
			Assert.False(board.HasMatch());
			Assert.Equal(25, board.PiecesOnTheirSpots());
		}

		[Fact]
		public void ReachingTheScoreGoalWinsTheRoundAndRecordsTheStars()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-board-score");

			for (int i = 0; i < 10 && !board.Puzzle.roundOver; i++)
			{
				board.PlayAMatch();
			}
			string next = "UIGlobal/DialogParent/PostRoundPopup(Clone)/Next";
			PuzzleBoard.RunUntil(() => Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == next));

			Assert.True(board.Puzzle.progressEvent.goalAchieved);
			Assert.Single(board.Raised<PuzzleRoundOverEvent>());
			Assert.True(board.Level.Stars >= 1);
			Assert.Equal(board.Puzzle.progressEvent.score, board.Level.Score);
			Assert.Equal(board.LivesBeforeTheRound, board.Lives.lives);
			Assert.Empty(board.BoardErrors());
		}

		// Level 1's round is over as soon as the move whose cascades reach its goal is resolved, not on a later move.
		[Fact]
		public void TheRoundEndsOnTheMoveThatReachesTheGoal()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			while (board.Puzzle.progressEvent.score < board.Puzzle.progressEvent.scoreGoal)
			{
				Assert.False(board.Puzzle.roundOver);
				board.PlayAMatch();
				board.WaitForTheMove();
			}

			Assert.True(board.Puzzle.roundOver);
			Assert.True(board.Puzzle.progressEvent.goalAchieved);
		}

		// The HUD's pause button pauses the round under the pause menu, whose Resume lets it go on; paused again, Quit asks
		// to confirm, and the confirm's Quit ends the round and goes back to the map.
		[Fact]
		public void PauseResumeThenPauseAndQuitThroughTheConfirmEndsTheRound()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			Assert.True(Program.Play("press " + kHudPause));
			Assert.True(board.Puzzle.IsPaused);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(Program.Play("press " + kPauseMenu + "/Resume"));
			PuzzleBoard.RunUntil(() => !board.Puzzle.IsPaused);
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(board.Raised<PuzzleRoundOverEvent>());

			Assert.True(Program.Play("press " + kHudPause));
			Assert.True(Program.Play("press " + kPauseMenu + "/Quit"));
			PuzzleBoard.WaitForButton(kQuitConfirm + "/Quit");
			Assert.True(board.Puzzle.IsPaused);
			Assert.Empty(board.Raised<PuzzleRoundOverEvent>());
			Assert.True(Program.Play("press " + kQuitConfirm + "/Quit"));

			Assert.Single(board.Raised<PuzzleRoundOverEvent>());
			Assert.Equal(eStates.map, board.Raised<GameRequestStateEvent>().Last().requestState);
		}

		// Retry from the pause menu's settings pane gives the round up for the lost round's popup, whose Retry plays the
		// level again.
		[Fact]
		public void RetryFromThePauseMenuPlaysTheLevelAgain()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			Assert.True(Program.Play("press " + kHudPause));
			Assert.True(Program.Play("press " + kPauseMenu + "/Settings/Retry"));
			string retry = "UIGlobal/DialogParent/PostGameFail(Clone)/Retry";
			PuzzleBoard.WaitForButton(retry);
			Assert.True(Program.Play("press " + retry));

			PuzzleBoard.RunUntil(() => board.Raised<PuzzleRoundStartEvent>().Count == 2);
			Assert.Equal(20, global::Puzzle.get.movesEvent.movesLeft);
		}

		[Fact]
		public void TheRoundsEventsCountTheMovesAndTheScoreThatTheHudShows()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			List<PuzzleScoreEvent> shown = new List<PuzzleScoreEvent>();
			ZEventSystem.AddListener<PuzzleScoreEvent>(e => shown.Add(e));

			board.PlayAMatch();
			StandIn.RunFrames(120);

			PuzzleMoveCompleteEvent move = Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.Equal(19, board.Raised<PuzzleMovesEvent>().Last().movesLeft);
			Assert.True(move.moveTotalScore > 0);
			Assert.Equal(move.moveTotalScore, board.Raised<PuzzleProgressEvent>().Last().score);
			Assert.Equal(move.moveTotalScore, shown.Last().Score);
		}

		// The HUD's labels: the level's moves and a score of 0 from the round's start, then the
		// moves left and the round's score after each move.
		[Fact]
		public void TheHudShowsTheMovesAndScoreFromTheStartAndAfterEachMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start("level-003");	// a goal that two moves don't reach
			TMPro.TextMeshProUGUI moves = GameObject.Find(kHud + "/Moves").GetComponent<TMPro.TextMeshProUGUI>();
			TMPro.TextMeshProUGUI score = GameObject.Find(kHud + "/ScorePosition/ScoreObjective(Clone)/Score").GetComponent<TMPro.TextMeshProUGUI>();
			Assert.Equal("3", moves.text);
			Assert.Equal("0", score.text);

			board.PlayAMatch();
			StandIn.RunFrames(60);
			Assert.Equal("2", moves.text);
			Assert.Equal(board.Puzzle.progressEvent.score.ToString(), score.text);
			int firstScore = board.Puzzle.progressEvent.score;
			board.PlayAMatch();
			StandIn.RunFrames(60);
			Assert.Equal("1", moves.text);
			Assert.True(board.Puzzle.progressEvent.score > firstScore);
			Assert.Equal(board.Puzzle.progressEvent.score.ToString(), score.text);
		}

		// Two pregame powerups the player has (their unlock level reached) chosen on the pre-round popup: each is spent and
		// placed on the board as its special piece when the round starts; the third, not yet unlocked, shows locked.
		[Fact]
		public void TwoPregamePowerupsChosenOnThePreRoundPopupArePlacedOnTheBoard()
		{
			string slot = "UIGlobal/DialogParent/PreRoundPopup(Clone)/Powerups/Slot{0}/PreGamePowerupButton(Clone)";
			PowerupInventoryItem[] chosen = null;
			using PuzzleBoard board = PuzzleBoard.Start(onTheMap: () =>
			{
				PowerupInventoryEvent inventory = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().powerupInventory;
				chosen = new[] { inventory.getInv("#Powerup_Pregame_Lineclear"), inventory.getInv("#Powerup_Pregame_Bomb") };
				foreach (PowerupInventoryItem item in chosen)
				{
					item.getPowerup.m_PreGameUnlockLevel = 1;
					item.gifted(1, "test");
				}
			}, onThePopup: () =>
			{
				Assert.True(GameObject.Find(string.Format(slot, 2) + "/locked").activeSelf);
				Assert.True(Program.Play("press " + string.Format(slot, 0)));
				Assert.True(Program.Play("press " + string.Format(slot, 1)));
				Assert.True(GameObject.Find(string.Format(slot, 1) + "/selected").activeSelf);
			});

			Assert.All(chosen, item => Assert.Equal(0, item.available));
			List<string> types = board.Puzzle.allPieces.Select(p => p.m_PieceType.ToString()).ToList();
			Assert.Single(types, t => t.EndsWith("_AreaBomb"));
			Assert.Single(types, t => t.EndsWith("_RowClear") || t.EndsWith("_ColumnClear"));
		}

		[Fact]
		public void APowerupFromItsButtonHitsTheTouchedSpotWithoutSpendingAMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PowerupInventoryItem hammer;
			board.HammerButton(1, out hammer);
			CRPair crTarget = new CRPair(2, 2);
			PuzzlePiece target = board.Puzzle.GetPiece(crTarget);

			Assert.True(Program.Play("press " + kHammer));
			Assert.True(board.Puzzle.IsPowerupInProgress);
			board.Tap(crTarget);
			StandIn.RunFrames(300);

			Assert.False(board.Puzzle.IsPowerupInProgress);
			Assert.NotSame(target, board.Puzzle.GetPiece(crTarget));
			Assert.Equal(0, hammer.available);
			Assert.Contains(hammer.getPowerup, board.Puzzle.movesEvent.powerupsUsed);
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void TheLevelRecordCountsTheBoardAndItsFillColors()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			// The record of the level that the round's start hands on (to analytics, the difficulty manager).
			PuzzleLevelInfo info = Assert.Single(board.Raised<PuzzleRoundStartEvent>()).Snapshot;

			Assert.Equal(20, info.MoveLimit);
			Assert.Equal(5, info.GameboardWidth);
			Assert.Equal(5, info.GameboardHeight);
			Assert.Equal(4, info.NumberOfFillColors);
			Assert.Equal(1000, info.OneStarRequirement);
			Assert.Equal(0, info.Data["RequiredCarrots2x1"]);	// exported under each count's own name
		}

		// Rules and error paths.

		// Play on the pre-round popup while a toggle group holds the game's input (ToggleGroups' lock): the popups still go
		// and the round starts.
		[Fact]
		public void PlayWhileTheInputIsHeldClosesThePopupsAndStartsTheRound()
		{
			try
			{
				using PuzzleBoard board = PuzzleBoard.Start(onThePopup: () => ToggleGroups.m_AllowInput = false);
				Assert.False(UIPopupManager.Instance.IsPopupShowing());
			}
			finally
			{
				ToggleGroups.m_AllowInput = true;
			}
		}

		// Above and below on the board go by row (up is row minus one), whatever the columns: IsAbove(other), the other is
		// above it.
		[Fact]
		public void APositionIsAboveOrBelowAnotherByItsRow()
		{
			CRPair crC2 = new CRPair("c2");
			Assert.True(crC2.IsAbove(new CRPair("d1")));
			Assert.False(crC2.IsAbove(new CRPair("b3")));
			Assert.True(crC2.IsBelow(new CRPair("b3")));
			Assert.False(crC2.IsBelow(new CRPair("d1")));
		}

		[Fact]
		public void ASwapWithoutAMatchSwapsBackAndSpendsNoMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			MatchThree.CBoardAnalyzer analyzer = board.Puzzle.MatchThree_GetBoardAnalyzer();
			MatchThree.CBoardAnalyzer.CSimpleBoard simpleBoard = board.Puzzle.MatchThree_GetSimpleBoard();
			simpleBoard.Fill(board.Puzzle);
			PuzzlePiece piece = board.Puzzle.allPieces.First(pp =>
			{
				PuzzlePiece right = board.Puzzle.GetPiece(pp.coordinates + CRPair.right);
				return right != null && !analyzer.HasMove(pp.coordinates, right.coordinates, simpleBoard);
			});
			CRPair crPiece = piece.coordinates;
			PuzzlePiece other = board.Puzzle.GetPiece(crPiece + CRPair.right);

			board.Swipe(crPiece, crPiece + CRPair.right);

			Assert.Same(piece, board.Puzzle.GetPiece(crPiece));
			Assert.Same(other, board.Puzzle.GetPiece(crPiece + CRPair.right));
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Empty(board.Raised<PuzzleMoveCompleteEvent>());
		}

		[Fact]
		public void AMatchThatBringsPiecesTogetherCascadesInTheSameMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			// Swapping the 1 and the 2 of the third column's last two rows makes 1-1-1 on the bottom row; its pieces gone,
			// the columns above fall one row and bring 2-2 down beside the bottom row's last 2: a cascade of 2-2-2.
			board.Lay("34134", "13413", "41341", "32143", "11224");
			List<PuzzlePiece> cascade = new List<PuzzlePiece> { board.Puzzle.GetPiece(new CRPair(1, 3)), board.Puzzle.GetPiece(new CRPair(2, 4)), board.Puzzle.GetPiece(new CRPair(3, 4)) };
			Assert.False(board.HasMatch());

			board.Swipe(new CRPair(2, 3), new CRPair(2, 4));

			Assert.All(cascade, pp => Assert.True(pp == null || pp.IsDying));
			Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.False(board.HasMatch());
		}

		[Fact]
		public void RunningOutOfMovesOffersMoreMovesAndDecliningLosesTheRound()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			zCurrentUser.instance.setBool("HasSeenBuyMovesFTUE", true, UserDataStore.LocalAndServer);	// else a near miss shows the offer's FTUE
			board.Puzzle.movesEvent.AddMoves(1 - board.Puzzle.movesEvent.movesLeft, true);

			board.PlayAMatch();
			PuzzleBoard.RunUntil(() => Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == kOutOfMovesQuit));

			Assert.True(board.Puzzle.roundOver);
			Assert.Single(board.Raised<PuzzleOutOfMovesEvent>());
			Assert.Empty(board.Raised<PuzzleRoundOverEvent>());

			// The player declines the offer: the round is lost.
			Assert.True(Program.Play("press " + kOutOfMovesQuit));
			StandIn.RunFrames(120);

			Assert.Single(board.Raised<PuzzleRoundOverEvent>());
			Assert.False(board.Puzzle.progressEvent.goalAchieved);
			Assert.Equal(PuzzleProgressEvent.RoundResult.Loss, board.Puzzle.progressEvent.m_RoundResult);
			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PostGameFail));
			// The life taken at the start is given back at the round's end, then taken for the loss.
			Assert.Equal(board.LivesBeforeTheRound - 1, board.Lives.lives);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void ATouchOffTheBoardSelectsNothingAndSpendsNoMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			Dictionary<BoardSpot, PuzzlePiece> before = board.Pieces();

			board.Swipe(new Vector2(20, 20), new Vector2(20, 300));

			Assert.Equal(0, board.Puzzle.selectedList.Count);
			Assert.Equal(before, board.Pieces());
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Empty(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void APowerupPressedOnceTheRoundIsOverIsCancelled()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			board.Puzzle.movesEvent.AddMoves(1 - board.Puzzle.movesEvent.movesLeft, true);
			board.PlayAMatch();
			StandIn.RunFrames(60);
			Assert.True(board.Puzzle.roundOver);
			PowerupInventoryItem hammer;
			board.HammerButton(1, out hammer);

			Assert.True(Program.Play("press " + kHammer));

			Assert.Single(board.Raised<CancelPowerupEvent>());
			Assert.False(board.Puzzle.IsPowerupInProgress);
			Assert.Equal(1, hammer.available);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void APowerupWithNoneLeftIsNotUsedAndItsOfferOpens()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PowerupInventoryItem hammer;
			board.HammerButton(0, out hammer);
			Dictionary<BoardSpot, PuzzlePiece> before = board.Pieces();

			Assert.True(Program.Play("press " + kHammer));
			StandIn.RunFrames(30);
			board.Tap(new CRPair(2, 2));
			StandIn.RunFrames(60);

			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PowerupConfirm));
			Assert.Equal(before, board.Pieces());
			Assert.Equal(0, hammer.available);
			Assert.Empty(board.Puzzle.movesEvent.powerupsUsed);
			Assert.Empty(board.BoardErrors());
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using leash.core.subsystems;
using leash.game;
using Pets.Tests.LocAudio;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Puzzle
{
	// The shipped levels of the map's chapters as a tester starts them (`-startuplevel N`), each played on its board.
	public class LevelsTests
	{
		private const string kQuit = "UIGlobal/DialogParent/OutOfMoves(Clone)/Quit";
		private const string kRetry = "UIGlobal/DialogParent/PostGameFail(Clone)/Retry";

		// Where the host's `board` shows the piece of a spot, as a line's "X Y".
		private static string At(string board, CRPair cr)
		{
			string[] words = board.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("[host] piece " + cr.col + "," + cr.row + " ")).Split(' ');
			return words[5] + " " + words[6];
		}

		// The player's drag between two pieces where `board` shows them, and its move resolved.
		private static void Drag(PuzzleBoard board, CRPair crFrom, CRPair crTo)
		{
			string shown = TestEngine.Printed("board");
			Assert.True(Program.Play("drag " + At(shown, crFrom) + " " + At(shown, crTo)));
			Assert.True(Program.Play("wait 30"));
			board.WaitForTheMove();
		}

		// A match played: the first move the board offers that the swap takes.
		private static void PlayAMove(PuzzleBoard board)
		{
			int moves = board.Puzzle.movesEvent.movesLeft;
			foreach (MatchThree.CBoardAnalyzer.CPotentialMatch move in board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().Where(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0).ToList())
			{
				Drag(board, move.m_crFrom, move.m_crTo);
				if (board.Puzzle.movesEvent.movesLeft != moves)
				{
					break;
				}
			}
		}

		// Level 3's goal is out of reach of its three moves: the round is lost on them, and Retry on the lost round's screen
		// plays the level again.
		[Fact]
		public void LevelThreeIsLostOnItsMovesAndRetryPlaysItAgain()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 3);
			zCurrentUser.instance.setBool("HasSeenBuyMovesFTUE", true, UserDataStore.LocalAndServer);
			for (int i = 0; i < 10 && board.Puzzle.movesEvent.movesLeft > 0; i++)
			{
				PlayAMove(board);
			}
			PuzzleBoard.WaitForButton(kQuit);
			Assert.False(board.Puzzle.progressEvent.goalAchieved);

			Assert.True(Program.Play("press " + kQuit));
			PuzzleBoard.WaitForButton(kRetry);
			Assert.True(Program.Play("press " + kRetry));
			PuzzleBoard.RunUntil(() => board.Raised<PuzzleRoundStartEvent>().Count == 2);

			Assert.Equal(2, SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.OverallLevelIndex);
			Assert.Equal(3, global::Puzzle.get.movesEvent.movesLeft);
		}

		// Level 4 collects the first color's pieces: the HUD's goal slot shows how many are left, counts down as the
		// player's moves match them, and shows its check mark once the goal completes.
		[Fact]
		public void LevelFoursGoalSlotCountsDownAsItsPiecesAreMatchedAndCompletes()
		{
			const string kSlot = "UIGlobal/HUDCanvas/GameHUD(Clone)/Goals/Goal0";
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 4);
			Objective collect = ObjectiveManager.get.GetActiveObjectiveByType(Objective.Types.MatchingTypeP1);
			List<int> shown = new List<int> { 15 };
			Assert.Contains("[host] text " + kSlot + "/Count: 15", TestEngine.Printed("texts"));

			while (!collect.IsComplete && board.Puzzle.movesEvent.movesLeft > 0)
			{
				PlayAMove(board);
				Match count = Regex.Match(TestEngine.Printed("texts"), Regex.Escape(kSlot) + "/Count: (\\d+)");
				if (count.Success)
				{
					shown.Add(int.Parse(count.Groups[1].Value));
				}
			}
			PuzzleBoard.RunUntil(() => !TestEngine.Printed("texts").Contains(kSlot + "/Count"));

			Assert.True(collect.IsComplete);
			Assert.Equal(shown.OrderByDescending(n => n), shown);
			Assert.Contains(shown, n => n > 0 && n < 15);
			Assert.True(GameObject.Find(kSlot + "/CheckMark").activeSelf);
			Assert.True(board.Puzzle.progressEvent.goalAchieved);
		}

		// Level 14's data introduces Chloe (the Big Dog Park's first level, its node pressed at a tester's start at level 15):
		// her scene brings her onto the round in Max's place, and a tap on her (the host's line) touches her.
		[Fact]
		public void LevelFourteenIntroducesChloeAndHerSceneBringsHerOntoTheRound()
		{
			using PuzzleBoard board = PuzzleBoard.Start("level-014", startupLevel: 15, node: "pfr_map(Clone)/MapZone_DogParkLarge(Clone)/Offset/Nodes/MapNode(Clone)");
			Assert.Equal("Chloe", board.Level.Tuning.CharacterIntroducedInLevel);

			Assert.Equal(Puzzle_Character.Character.Chloe, board.Puzzle.GetCharacter());
			Puzzle_Character chloe = ZEnvironment.get.GetComponentInChildren<Puzzle_Character>();
			Assert.Equal(new[] { "chloe" }, CharacterTouchTests.Taps(ZEnvironment.get.m_SceneCamera, chloe.transform.position));
			Assert.Empty(board.BoardErrors());
		}

		// Level 12 is laid out for a match of five and a combo: swapping c3's piece with c4's below it makes five of a
		// color in the bottom row, the match leaves a colour bomb on c4 and c4's row clear above it; the two swapped are a
		// combo (the bomb makes every piece of the row clear's color a row clear, and they go off), which scores the
		// level's goal in one move.
		[Fact]
		public void LevelTwelvesLayoutPlaysAColourBombAndThenACombo()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 12);
			board.Listen<ComboExecutedEvent>();
			string shown = TestEngine.Printed("board");
			Assert.Contains("[host] piece 2,4 P2_RowClear at ", shown);
			Assert.DoesNotContain("ColorBomb", shown);

			Drag(board, new CRPair("c3"), new CRPair("c4"));
			shown = TestEngine.Printed("board");
			Assert.Contains("[host] piece 2,3 P2_RowClear at ", shown);
			Assert.Contains("[host] piece 2,4 ColorBomb at ", shown);
			Assert.Empty(board.Raised<ComboExecutedEvent>());

			Drag(board, new CRPair("c4"), new CRPair("c3"));
			Assert.Equal(PuzzlePieceMod.eTypes.ReplaceColorBomb, board.Raised<ComboExecutedEvent>().First().m_eType);
			Assert.True(int.Parse(Regex.Match(TestEngine.Printed("board"), "score (\\d+)").Groups[1].Value) >= 3000);
		}

		// Level 15 is taller than its view (ten rows, five in view): its scene's corners clip the board to the view, and as
		// the round starts the game's scroll (PuzzleScrollForObjective, on the puzzle's object) moves the board down by the
		// five rows out of view, as `board` shows, to frame the rows it aims at (its bottom row the view's last: rows 0 to 4);
		// those are in the view, the rest out of it, and a match among them plays.
		[Fact]
		public void LevelFifteenTallerThanItsViewScrollsItsFirstRowsIntoTheViewAndAMatchAmongThemPlays()
		{
			string entered = null;
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 15, onTheMap: () => ZEventSystem.AddListener<PuzzlePresentationEvent>(e =>
			{
				if (e.type == PuzzlePresentationEvent.types.BoardEntryFinish)
				{
					entered = TestEngine.Printed("board");
				}
			}));
			PuzzleBoard.RunUntil(() => !board.Puzzle.m_ScrollForObjectiveScript.IsAnimating());
			string started = TestEngine.Printed("board");
			Func<string, int, float> y = (shown, row) => float.Parse(At(shown, new CRPair(0, row)).Split(' ')[1]);

			Assert.True(board.Puzzle.m_ScrollForObjectiveScript.enabled);
			Assert.InRange(y(entered, 9) - y(started, 9), y(entered, 4) - y(entered, 9) - 2, y(entered, 4) - y(entered, 9) + 2);
			Assert.All(Enumerable.Range(0, 10), row => Assert.Equal(row >= 5, board.Puzzle.GetPiece(new CRPair(0, row)).isScrollClipped));

			MatchThree.CBoardAnalyzer.CPotentialMatch move = board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0 && m.m_crFrom.row < 5 && m.m_crTo.row < 5);
			Drag(board, move.m_crFrom, move.m_crTo);
			Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
			Assert.True(board.Puzzle.progressEvent.score > 0);
			Assert.Empty(board.BoardErrors());
		}

		// The board lies on the screen, centred on the puzzle's place (the view's centre, where
		// CalculatePuzzleBoardUsingBGCamera puts it), its columns left to right in the level data's order, as `board` shows:
		// level 1, and level 14 in Chloe's scene.
		[Theory]
		[InlineData(1)]
		[InlineData(14)]
		public void TheBoardLiesOnTheScreenCentredWithItsColumnsInTheLevelDatasOrder(int level)
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: level);
			string shown = TestEngine.Printed("board");
			Func<CRPair, Vector2> screen = cr => new Vector2(float.Parse(At(shown, cr).Split(' ')[0]), float.Parse(At(shown, cr).Split(' ')[1]));
			List<Vector2> at = board.Puzzle.board.Select(bs => screen(bs.coordinates)).ToList();
			Vector2 centre = ZEnvironment.get.m_SceneCamera.WorldToScreenPoint(board.Puzzle.transform.position);

			Assert.Equal(25, at.Count);
			Assert.All(at, v => Assert.True(v.x > 0 && v.x < Screen.width && v.y > 0 && v.y < Screen.height, v.ToString()));
			Assert.InRange(at.Average(v => v.x), Screen.width / 2f - 1, Screen.width / 2f + 1);
			Assert.InRange(at.Average(v => v.y), centre.y - 1, centre.y + 1);
			Assert.All(Enumerable.Range(1, 4), col => Assert.True(screen(new CRPair(col, 0)).x > screen(new CRPair(col - 1, 0)).x));
		}

		// Level 13 is laid out with no move left: the shuffle runs before the player's first move and leaves moves.
		[Fact]
		public void LevelThirteenLaidOutWithNoMoveIsShuffledBeforeTheFirstMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 13);
			PuzzleBoard.RunUntil(() => board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches()?.Count > 0 && !board.Puzzle.anyMoving);

			string[] laid = { "12341", "34123", "12341", "34123", "12341" };
			string now = string.Concat(Enumerable.Range(0, 25).Select(i => (int)board.Puzzle.GetPiece(new CRPair(i % 5, i / 5)).m_PieceType));
			Assert.NotEqual(string.Concat(laid), now);
			Assert.False(board.HasMatch());
		}
	}
}

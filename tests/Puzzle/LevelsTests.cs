using System.Linq;
using System.Reflection;
using Host;
using leash.core.subsystems;
using leash.game;
using Xunit;

namespace Pets.Tests.Puzzle
{
	// The shipped levels of the map's chapters as a tester starts them (`-startuplevel N`), each played on its board.
	public class LevelsTests
	{
		private const string kQuit = "UIGlobal/DialogParent/OutOfMoves(Clone)/Quit";
		private const string kRetry = "UIGlobal/DialogParent/PostGameFail(Clone)/Retry";

		// A match played (the first of the board's potential matches that the swap takes), and its move resolved.
		private static void PlayAMove(PuzzleBoard board)
		{
			FieldInfo finishing = typeof(global::Puzzle).GetField("m_bFinishingMove", BindingFlags.Instance | BindingFlags.NonPublic);
			int moves = board.Puzzle.movesEvent.movesLeft;
			foreach (MatchThree.CBoardAnalyzer.CPotentialMatch move in board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().Where(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0).ToList())
			{
				board.Swipe(move.m_crFrom, move.m_crTo);
				PuzzleBoard.RunUntil(() => !(bool)finishing.GetValue(board.Puzzle));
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

		// Level 4 collects the first color's pieces: its goal counts down as they are matched, and completes.
		[Fact]
		public void LevelFoursCollectGoalCountsDownAsItsPiecesAreMatchedAndCompletes()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 4);
			Objective collect = ObjectiveManager.get.GetActiveObjectiveByType(Objective.Types.MatchingTypeP1);
			Assert.Equal(15, collect.Remaining);

			while (!collect.IsComplete && board.Puzzle.movesEvent.movesLeft > 0)
			{
				int before = collect.Remaining;
				PlayAMove(board);
				Assert.True(collect.Remaining <= before);
			}

			Assert.True(collect.IsComplete);
			Assert.True(board.Puzzle.progressEvent.goalAchieved);
		}

		// Level 12 is laid out for a match of five: swapping c3's piece with c4's below it makes five of a color in the
		// bottom row, and the match leaves a colour bomb.
		[Fact]
		public void LevelTwelvesLayoutPlaysAMatchOfFiveIntoAColourBomb()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 12);
			Assert.DoesNotContain(board.Puzzle.allPieces, pp => pp.m_PieceType == CommonLevelSetRes.ePrefabTypes.ColorBomb);

			board.Swipe(new CRPair("c3"), new CRPair("c4"));

			Assert.Contains(board.Puzzle.allPieces, pp => pp.m_PieceType == CommonLevelSetRes.ePrefabTypes.ColorBomb && pp.IsMatchAllPiece);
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

using System.Collections.Generic;
using System.Linq;
using Pets.Tests.Puzzle;
using Pets.Tests.Store;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class ObstaclesTests
	{
		// The vent of level 5 (a0-b2) holds its cells; three matches beside it break it; broken, it opens (its animator's "open"
		// clip, at whose end it frees its cells' fill holds and leaves the board): its cells fill and a swap among them plays.
		// Retried from the pause menu, the level's second round has a vent of its own that breaks and opens the same.
		[Fact]
		public void TheLevelsVentTakesTheHitsOfMatchesBesideItBreaksOpensAndItsCellsFillAndPlayInTwoRounds()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 5);
			BreakTheVentAndSwapInItsCells(board);

			StoreGame.Press("UIGlobal/HUDCanvas/GameHUD(Clone)/Pause");
			StoreGame.Press("UIGlobal/DialogParent/PauseMenu(Clone)/Settings/Retry");
			StoreGame.Press("UIGlobal/DialogParent/PostGameFail(Clone)/Retry");
			PuzzleBoard.RunUntil(() => board.Raised<PuzzlePresentationEvent>().Count(e => e.type == PuzzlePresentationEvent.types.IntroComplete) == 2);
			board.Puzzle = global::Puzzle.get;
			BreakTheVentAndSwapInItsCells(board);
			Assert.Empty(board.BoardErrors());
		}

		private static void BreakTheVentAndSwapInItsCells(PuzzleBoard board)
		{
			IceBlock vent = board.Puzzle.GetComponentInChildren<IceBlock>();
			List<BoardSpot> held = board.Puzzle.board.Where(bs => bs.isInIceBlock).ToList();
			Assert.Equal(new[] { "a0", "b0", "a1", "b1", "a2", "b2" }, held.Select(bs => bs.coordinates.print).ToArray());
			Assert.Equal("3", vent.m_HitsLabel.text);

			List<IceBlockEvent.eActions> heard = new List<IceBlockEvent.eActions>();
			ZEventSystem.EventDelegate<IceBlockEvent> listener = e => heard.Add(e.action);
			ZEventSystem.AddListener(listener);
			try
			{
				for (int i = 0; i < 15 && !vent.destroyed; i++)
				{
					board.PlayAMatch();
				}
			}
			finally
			{
				ZEventSystem.RemoveListener(listener);
			}

			// Each hit counts down; the third breaks it and frees its cells.
			Assert.True(vent.destroyed);
			Assert.Equal(3, vent.hits);
			Assert.Equal(new[] { IceBlockEvent.eActions.hit, IceBlockEvent.eActions.hit, IceBlockEvent.eActions.hit, IceBlockEvent.eActions.destroyed }, heard.ToArray());
			Assert.False(vent.m_HitsLabel.gameObject.activeSelf);
			Assert.DoesNotContain(held, bs => bs.isInIceBlock);

			// Open, it leaves the board; its cells take pieces and a swap among them plays.
			PuzzleBoard.RunUntil(() => vent == null);
			board.WaitForTheMove();
			Assert.All(held, bs => Assert.True(bs.moveable && bs.puzzlePiece != null, bs.coordinates.print));
			MatchThree.CBoardAnalyzer.CPotentialMatch move = board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0 && held.Any(bs => bs.coordinates == m.m_crFrom || bs.coordinates == m.m_crTo));
			int moves = board.Puzzle.movesEvent.movesLeft;
			board.Swipe(move.m_crFrom, move.m_crTo);
			Assert.Equal(moves - 1, board.Puzzle.movesEvent.movesLeft);
		}
	}
}

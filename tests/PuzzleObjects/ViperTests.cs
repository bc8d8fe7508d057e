using System.Collections.Generic;
using System.Linq;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class ViperTests
	{
		// The viper's level (Board_Viper): a viper down the first column, head a2, body a3, tail a4; missed, it
		// moves a spot; hit, it shrinks a spot.

		private static string[] Held(PuzzleBoard board)
		{
			return board.Puzzle.board.Where(bs => bs.m_Viper).Select(bs => bs.coordinates.print).ToArray();
		}

		// Plays the swap, with the viper's hits heard.
		private static List<ViperManager.ViperHitEvent> Swipe(PuzzleBoard board, CRPair crFrom, CRPair crTo)
		{
			board.Listen<ViperManager.ViperHitEvent>();
			board.Swipe(crFrom, crTo);
			StandIn.RunFrames(60);
			return board.Raised<ViperManager.ViperHitEvent>();
		}

		[Fact]
		public void AMoveThatMissesTheViperMovesItsHeadOnASpotAndFreesItsTail()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 6);
			Assert.Equal(new[] { "a2", "a3", "a4" }, Held(board));
			// Swapping d3 and e3 matches e2-e3-e4, away from the viper.
			board.Lay("12341", "34123", "12341", "34113", "12341");

			List<ViperManager.ViperHitEvent> hits = Swipe(board, new CRPair(3, 3), new CRPair(4, 3));

			Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.Empty(hits);
			// The head went on a free side spot (up or right; not back into its body), the tail's spot is free.
			string[] held = Held(board);
			Assert.Equal(3, held.Length);
			Assert.Contains("a2", held);
			Assert.Contains("a3", held);
			Assert.Contains(held.Except(new[] { "a2", "a3" }).Single(), new[] { "a1", "b2" });
			Assert.False(board.Puzzle.GetBoardSpot(new CRPair("a4")).blocked);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AMatchBesideTheViperHitsItsBodyAndItShrinksInsteadOfMoving()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 6);
			// Swapping d2 and d3 matches b3-c3-d3, beside the viper's body at a3.
			board.Lay("12341", "34123", "12341", "34413", "12341");

			List<ViperManager.ViperHitEvent> hits = Swipe(board, new CRPair(3, 2), new CRPair(3, 3));

			Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			ViperManager.ViperHitEvent hit = hits.First();
			Assert.Equal("a3", hit.coordinates.print);
			Assert.Equal(CRPair.eRelatives.left, hit.direction);
			// Hit, it does not move: its tail's spot is freed.
			Assert.Equal(new[] { "a2", "a3" }, Held(board));
			Assert.Empty(board.BoardErrors());
		}
	}
}

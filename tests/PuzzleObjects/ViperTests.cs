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

		// What the player sees of the viper: the host's `board` marks the pieces of the spots it holds "viper", and its head and
		// each segment of its body (built from the level set's prefabs, under the puzzle) lie on those spots.
		private static void AssertShown(PuzzleBoard board, string sHead)
		{
			string[] held = Held(board).OrderBy(s => s).ToArray();
			string[] marked = TestEngine.PrintedLines("board").Where(l => l.EndsWith(" viper")).Select(l => l.Split(' ')[2].Split(',')).Select(cr => new CRPair(int.Parse(cr[0]), int.Parse(cr[1])).print).ToArray();
			Assert.Equal(held, marked.OrderBy(s => s));
			Dictionary<string, string> lying = board.Puzzle.transform.Cast<Transform>().Where(t => t.name.StartsWith("Viper")).ToDictionary(t => board.Puzzle.board.Single(bs => bs.localPosition == t.localPosition).coordinates.print, t => t.name);
			Assert.Equal(held, lying.Keys.OrderBy(s => s));
			Assert.StartsWith("ViperHead", lying[sHead]);
			Assert.Equal(held.Length - 1, lying.Values.Count(n => n.StartsWith("ViperBody")));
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
		public void TheViperShowsWhereItLiesAMoveThatMissesItMovesItsHeadOnASpotAndFreesItsTailAndASwapIntoItIsRefused()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 6);
			Assert.Equal(new[] { "a2", "a3", "a4" }, Held(board));
			AssertShown(board, "a2");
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
			string head = held.Except(new[] { "a2", "a3" }).Single();
			Assert.Contains(head, new[] { "a1", "b2" });
			Assert.False(board.Puzzle.GetBoardSpot(new CRPair("a4")).blocked);
			AssertShown(board, head);

			// Swapping b3 with a3 (its body) would line a3's piece up with c3 and d3 (laid of its type X, the other types
			// Y, Z, W laid without a match): the swap is refused, no move spent.
			BoardSpot body = board.Puzzle.GetBoardSpot(new CRPair("a3"));
			PuzzlePiece under = body.puzzlePiece;
			string types = under.m_PieceType.ToString().Substring(1, 1) + string.Concat("1234".Where(c => c != under.m_PieceType.ToString()[1]));
			board.Lay(new[] { "YZWYZ", "ZWYZW", "WYZWY", "WYXXZ", "ZWYZW" }.Select(r => string.Concat(r.Select(c => types["XYZW".IndexOf(c)]))).ToArray());
			int moves = board.Puzzle.movesEvent.movesLeft;
			Swipe(board, new CRPair("b3"), new CRPair("a3"));
			Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.Equal(moves, board.Puzzle.movesEvent.movesLeft);
			Assert.Same(under, body.puzzlePiece);
			AssertShown(board, head);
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
			AssertShown(board, "a2");
			Assert.Empty(board.BoardErrors());
		}
	}
}

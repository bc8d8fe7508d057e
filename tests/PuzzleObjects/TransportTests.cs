using System.Collections.Generic;
using System.Linq;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class TransportTests
	{
		[Fact]
		public void AfterAMoveTheConveyorBeltCarriesItsPiecesOneCellAlongItsLoop()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 7);
			board.Listen<ConveyorBeltEvent>();
			StandIn.RunFrames(90);	// the round's start ends with a FinishMove of its own, which leaves the belt still
			Assert.Empty(board.Raised<ConveyorBeltEvent>());
			// The belt loops a3 -> b3 -> b4 -> a4 -> a3; the move is at the top, far from it (c0 with c1 makes 1 1 1).
			board.Lay(
				"24311",
				"32142",
				"43234",
				"14423",
				"23142");
			string[] belt = { "a3", "b3", "b4", "a4" };
			List<PuzzlePiece> before = belt.Select(s => board.Puzzle.GetPiece(new CRPair(s))).ToList();
			Assert.All(board.Puzzle.board.Where(bs => belt.Contains(bs.coordinates.print)), bs => Assert.True(bs.isConveyorBelt));
			Assert.Equal(4, board.Puzzle.GetComponentsInChildren<ConveyorBelt>().Length);

			board.Swipe(new CRPair("c0"), new CRPair("c1"));

			Assert.Equal(new[] { true, false }, board.Raised<ConveyorBeltEvent>().Select(e => e.moving).ToArray());
			for (int i = 0; i < belt.Length; i++)
			{
				PuzzlePiece piece = before[i];
				CRPair crNext = new CRPair(belt[(i + 1) % belt.Length]);
				Assert.Same(piece, board.Puzzle.GetPiece(crNext));
				Assert.Equal(crNext, piece.coordinates);
				Assert.Equal(board.Puzzle.GetBoardCell(crNext).localPosition.x, piece.transform.localPosition.x);
				Assert.Equal(board.Puzzle.GetBoardCell(crNext).localPosition.y, piece.transform.localPosition.y);
			}
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void WhatTheConveyorBeltBringsTogetherIsMatchedAndRefilledBeforeTheNextMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 7);
			StandIn.RunFrames(90);	// as above
			// The belt's step brings a4's 1 to a3 and a3's 1 to b3, beside c3's 1.
			board.Lay(
				"24311",
				"32142",
				"43234",
				"14123",
				"13242");
			PuzzlePiece[] three = { board.Puzzle.GetPiece(new CRPair("a4")), board.Puzzle.GetPiece(new CRPair("a3")), board.Puzzle.GetPiece(new CRPair("c3")) };

			board.Swipe(new CRPair("c0"), new CRPair("c1"));

			Assert.DoesNotContain(board.Puzzle.board, bs => three.Contains(bs.puzzlePiece));
			Assert.False(board.HasMatch());
			// Each cell knows the spot the belt brought it, and the fill left none of them empty.
			Assert.All(board.Puzzle.board, bs => Assert.Same(bs, bs.boardCell.boardSpot));
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void TheColumnUnderAPortalFillsThroughItFromTheBottomOfTheColumnBeforeIt()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 8);
			// The fill segment runs from a4 to c0; the move (c0 with c1 makes 1 1 1 on the top row) empties c0.
			board.Lay(
				"24311",
				"32142",
				"43234",
				"12423",
				"23142");
			List<PuzzlePiece> column = Enumerable.Range(0, 5).Select(row => board.Puzzle.GetPiece(new CRPair(0, row))).ToList();

			board.Swipe(new CRPair("c0"), new CRPair("c1"));

			// a4's piece went through to c0, the first column fell one cell and filled from its top.
			Assert.Same(column[4], board.Puzzle.GetPiece(new CRPair("c0")));
			Assert.Equal(column.Take(4).ToArray(), Enumerable.Range(1, 4).Select(row => board.Puzzle.GetPiece(new CRPair(0, row))).ToArray());
			Assert.DoesNotContain(board.Puzzle.GetPiece(new CRPair("a0")), column);
			Assert.Equal(board.Puzzle.GetBoardCell(new CRPair("c0")).localPosition.y, column[4].transform.localPosition.y);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class SpecialPiecesTests
	{
		// A line clear special piece (its mod prefab: the mod type and SPLineClear) attached to the piece at cr, then hit.
		private static void HitLineClear(PuzzleBoard board, CRPair cr, PuzzlePieceMod.eTypes eType)
		{
			StandIn.RegisterPrefab("Puzzle/Mods/" + eType, go =>
			{
				go.AddComponent<PuzzlePieceMod>().m_Type = eType;
				go.AddComponent<SPLineClear>();
			});
			PuzzlePiece pp = board.Puzzle.GetPiece(cr);
			pp.AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/" + eType));
			SpecialPiece sp = pp.GetComponentInChildren<SpecialPiece>();
			sp.Hit(sp.GetComponent<PuzzlePieceMod>(), board.Puzzle, true, false, 0);
			StandIn.RunFrames(300);
		}

		private static List<PuzzlePiece> Line(PuzzleBoard board, bool bRow, int n)
		{
			return Enumerable.Range(0, 5).Select(i => board.Puzzle.GetPiece(bRow ? new CRPair(i, n) : new CRPair(n, i))).ToList();
		}

		[Fact]
		public void ARowClearPieceClearsItsWholeRowAndScores()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			int scoreBefore = board.Puzzle.progressEvent.score;

			HitLineClear(board, new CRPair(1, 2), PuzzlePieceMod.eTypes.RowClear);

			// The row's spots are empty (the move loop refills them after its special pieces), the rest stay.
			Assert.All(Line(board, true, 2), pp => Assert.True(pp == null || pp.IsDying));
			Assert.Equal(20, board.PiecesOnTheirSpots());
			Assert.True(board.Puzzle.progressEvent.score > scoreBefore);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AColumnClearPieceLeavesTheOtherColumnsAlone()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			List<List<PuzzlePiece>> others = new[] { 0, 1, 3, 4 }.Select(c => Line(board, false, c)).ToList();

			HitLineClear(board, new CRPair(2, 3), PuzzlePieceMod.eTypes.ColumnClear);

			Assert.Equal(others, new[] { 0, 1, 3, 4 }.Select(c => Line(board, false, c)).ToList());
			Assert.All(Line(board, false, 2), pp => Assert.True(pp == null || pp.IsDying));
			Assert.Equal(20, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class BoardEffectsTests
	{
		[Fact]
		public void AColorBombSwappedWithAPieceHitsEveryPieceOfThatPiecesColor()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			// A color bomb in the board's corner: its hit spreads over the whole board.
			PuzzlePiece bomb = board.Puzzle.GetPiece(new CRPair(0, 0));
			bomb.AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/ColorBomb"));
			PuzzlePiece.eMatchingPieceType eColor = board.Puzzle.GetPiece(new CRPair(1, 0)).m_MatchingPieceType;
			List<PuzzlePiece> sameColor = board.Puzzle.allPieces.Where(pp => pp != bomb && pp.m_MatchingPieceType == eColor).ToList();
			List<PuzzlePiece> others = board.Puzzle.allPieces.Where(pp => pp != bomb && pp.m_MatchingPieceType != eColor).ToList();
			int scoreBefore = board.Puzzle.progressEvent.score;

			board.Swipe(new CRPair(0, 0), new CRPair(1, 0));
			StandIn.RunFrames(300);

			Assert.All(sameColor, pp => Assert.True(pp == null || pp.IsDying));
			Assert.Contains(others, pp => pp != null && !pp.IsDying);
			Assert.True(bomb == null || bomb.IsDying);
			Assert.True(board.Puzzle.progressEvent.score > scoreBefore);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}
	}
}

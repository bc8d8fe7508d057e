using System.Collections.Generic;
using System.Linq;
using Host;
using leash.game.winflowcontrol;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class SpecialPiecesTests
	{
		// A line clear special piece (the level set's mod prefab) attached to the piece at cr, then hit.
		private static void HitLineClear(PuzzleBoard board, CRPair cr, PuzzlePieceMod.eTypes eType)
		{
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

		private static List<T> Swipe<T>(PuzzleBoard board, CRPair crFrom, CRPair crTo) where T : ZGameEvent
		{
			board.Listen<T>();
			board.Swipe(crFrom, crTo);
			StandIn.RunFrames(300);
			return board.Raised<T>();
		}

		// Taking the special logic off a piece that has none (as a triggered mod does) leaves it a plain piece.
		[Fact]
		public void RemovingTheSpecialLogicOfAPlainPieceLeavesItPlain()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PuzzlePiece pp = board.Puzzle.GetPiece(new CRPair("a0"));

			pp.RemoveSPLMod();

			Assert.Equal(PuzzlePieceMod.eTypes.invalid, pp.specialPieceLogicType);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AMatchOfFourMergesIntoALineClearPieceOfItsColor()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			// Swapping c1 and c2 makes 1-1-1-1 on row 2: four in a row make a column clear of their color.
			board.Lay("34123", "23134", "11214", "34342", "12123");

			List<ComboCreatedEvent> heard = Swipe<ComboCreatedEvent>(board, new CRPair(2, 1), new CRPair(2, 2));

			Assert.Equal(PuzzlePieceMod.eTypes.ColumnClear, Assert.Single(heard).m_eType);
			PuzzlePiece special = Assert.Single(board.Puzzle.allPieces, pp => pp.IsSpecialPiece);
			Assert.Equal(CommonLevelSetRes.ePrefabTypes.P1_ColumnClear, special.m_PieceType);
			Assert.Equal(PuzzlePiece.eMatchingPieceType.p1, special.m_MatchingPieceType);
			Assert.IsType<SPLineClear>(special.specialPiece);
			Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AMatchOfFiveMakesAColorBombThatClearsTheColorItIsSwappedWith()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-objects-collect");	// its goal is no score: the moves left stay
			// Swapping c1 and c2 makes 1-1-1-1-1 on row 2: five in a row make a color bomb, of no color.
			board.Lay("34123", "23134", "11211", "34342", "12123");

			List<ComboCreatedEvent> heard = Swipe<ComboCreatedEvent>(board, new CRPair(2, 1), new CRPair(2, 2));

			Assert.Equal(PuzzlePieceMod.eTypes.ColorBomb, Assert.Single(heard).m_eType);
			PuzzlePiece bomb = Assert.Single(board.Puzzle.allPieces, pp => pp.IsSpecialPiece);
			Assert.Equal(CommonLevelSetRes.ePrefabTypes.ColorBomb, bomb.m_PieceType);
			Assert.Equal(PuzzlePiece.eMatchingPieceType.none, bomb.m_MatchingPieceType);

			// Swapped with the piece below it, it clears that piece's color from the board.
			PuzzlePiece other = board.Puzzle.GetPiece(bomb.coordinates + CRPair.down);
			List<PuzzlePiece> color = board.Puzzle.allPieces.Where(pp => pp.m_MatchingPieceType == other.m_MatchingPieceType).ToList();
			Swipe<ComboExecutedEvent>(board, bomb.coordinates, other.coordinates);

			Assert.All(color, pp => Assert.True(pp == null || pp.IsDying));
			Assert.Equal(18, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AWinWithMovesLeftTurnsThemIntoSpecialPiecesThatGoOff()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-board-score");
			int nMovesLeft = -1;
			int nRewards = -1;
			int nBefore = 0;	// special pieces the round's own matches left on the board (a square's parakeet)
			ZEventSystem.EventDelegate<RemainingMovesBannerEvent> onBanner = e =>
			{
				nMovesLeft = board.Puzzle.movesEvent.movesLeft;
				nBefore = board.Puzzle.allPieces.Count(pp => pp.IsSpecialPiece);
			};
			ZEventSystem.EventDelegate<WinFlowControlEvent> onStage = e =>
			{
				if (e.ControlStageType == WinFlowControlStage.BonusCombosPlayOut)
				{
					nRewards = board.Puzzle.allPieces.Count(pp => pp.IsSpecialPiece);
				}
			};
			ZEventSystem.AddListener(onBanner);
			ZEventSystem.AddListener(onStage);
			try
			{
				for (int i = 0; i < 10 && !board.Puzzle.roundOver; i++)
				{
					board.PlayAMatch();
				}
				PuzzleBoard.RunUntil(() => Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == "UIGlobal/DialogParent/PostRoundPopup(Clone)/Next"));
			}
			finally
			{
				ZEventSystem.RemoveListener(onBanner);
				ZEventSystem.RemoveListener(onStage);
			}

			// A reward piece a move left, each worth the bonus; then they all go off and the board settles.
			Assert.True(nMovesLeft > 0);
			Assert.Equal(nMovesLeft, nRewards - nBefore);
			Assert.Equal(0, board.Puzzle.movesEvent.movesLeft);
			Assert.True(board.Puzzle.progressEvent.score >= 300 + 1000 * nMovesLeft);
			Assert.DoesNotContain(board.Puzzle.allPieces, pp => pp.IsSpecialPiece);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AMatchWithAnAreaClearPieceClearsTheSpotsAroundIt()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-objects-collect");	// its goal is no score: the moves left stay
			// Swapping d3 and e3 matches e2-e3-e4; e2 carries the area clear (radius 1: d1-e3, beyond the match).
			board.Lay("12341", "34123", "12341", "34113", "12341");
			board.Puzzle.GetPiece(new CRPair(4, 2)).AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/Bomb"));
			List<PuzzlePiece> around = new[] { 1, 2 }.Select(r => board.Puzzle.GetPiece(new CRPair(3, r))).ToList();
			around.Add(board.Puzzle.GetPiece(new CRPair(4, 1)));

			List<ComboExecutedEvent> heard = Swipe<ComboExecutedEvent>(board, new CRPair(3, 3), new CRPair(4, 3));

			Assert.Equal(PuzzlePieceMod.eTypes.Bomb, Assert.Single(heard).m_eType);
			Assert.All(around, pp => Assert.True(pp == null || pp.IsDying));
			Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void TwoColorBombsSwappedMergeIntoTheComboThatHitsTheWholeBoard()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-objects-collect");	// its goal is no score: the moves left stay
			board.Puzzle.GetPiece(new CRPair(0, 0)).AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/ColorBomb"));
			board.Puzzle.GetPiece(new CRPair(1, 0)).AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/ColorBomb"));
			List<PuzzlePiece> before = board.Puzzle.allPieces.ToList();
			board.Listen<PuzzlePieceDestroyed>();	// a piece's own object goes back to the pool, and the fill may take it again

			List<ComboExecutedEvent> heard = Swipe<ComboExecutedEvent>(board, new CRPair(0, 0), new CRPair(1, 0));

			// The merge is the move; the kept bomb goes off as the combo and hits every spot, whatever its color.
			Assert.Equal(PuzzlePieceMod.eTypes.DoubleColorBomb, heard.First().m_eType);
			List<PuzzlePiece> destroyed = board.Raised<PuzzlePieceDestroyed>().ConvertAll(e => e.pp);
			Assert.All(before, pp => Assert.Contains(pp, destroyed));
			Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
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

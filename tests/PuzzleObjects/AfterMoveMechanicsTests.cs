using System.Collections.Generic;
using System.Linq;
using MatchThree;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class AfterMoveMechanicsTests
	{
		// A climber (the piece prefab of the level set's climber: a non-matching piece with PieceClimber) on the top
		// row, in a column that the player's next match does not touch. Returns the match to play.
		private static CBoardAnalyzer.CPotentialMatch PutClimberOnTop(PuzzleBoard board, out PuzzlePiece climber)
		{
			StandIn.RegisterPrefab("Puzzle/Pieces/Climber", go =>
			{
				PuzzlePiece piece = go.AddComponent<PuzzlePiece>();
				piece.m_PieceType = CommonLevelSetRes.ePrefabTypes.ClimberPieceRed;
				piece.m_MatchingType = PuzzlePiece.eMatchingTypes.nonmatching;
				go.AddComponent<Animator>();
				PieceClimber pc = go.AddComponent<PieceClimber>();
				pc.m_ToClimbFlag = "climb";
				pc.m_ToIdleFlag = "idle";
				pc.m_IdleAnimationFrequency = 5f;
			});
			CBoardAnalyzer.CPotentialMatch move = board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0 && Touched(m).Count < 5);
			HashSet<int> touched = Touched(move);
			int col = Enumerable.Range(0, 5).First(c => !touched.Contains(c));
			climber = board.Puzzle.ReplacePiece(board.Puzzle.GetBoardSpot(new CRPair(col, 0)), Resources.Load<GameObject>("Puzzle/Pieces/Climber").GetComponent<PuzzlePiece>());
			climber.GetComponent<PieceClimber>().SetupForPieceType(PuzzlePiece.eMatchingPieceType.none);
			StandIn.RunFrames(30);
			return move;
		}

		// The columns that the move's swap and matches touch.
		private static HashSet<int> Touched(CBoardAnalyzer.CPotentialMatch move)
		{
			HashSet<int> touched = new HashSet<int> { move.m_crFrom.col, move.m_crTo.col };
			foreach (CBoardAnalyzer.CMatchBlock block in move.m_pBlocks)
			{
				foreach (CBoardAnalyzer.CSpan span in block.m_pSpanList.Where(s => s != null))
				{
					for (int c = Mathf.Min(span.m_oStart.col, span.m_oEnd.col); c <= Mathf.Max(span.m_oStart.col, span.m_oEnd.col); c++)
					{
						touched.Add(c);
					}
				}
			}
			return touched;
		}

		[Fact]
		public void AfterThePlayersMoveTheClimberClimbsOneSpotOrOffTheTop()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PuzzlePiece climber;
			CBoardAnalyzer.CPotentialMatch move = PutClimberOnTop(board, out climber);
			StandIn.RunFrames(100);
			Assert.Equal(0, climber.coordinates.row);
			// Where the climber is once the move's cascades are over, before the after-move operations run.
			int nRowBefore = -1;
			ZEventSystem.EventDelegate<PuzzlePreEnableNextMoveCheckEvent> beforeOperations = e => nRowBefore = climber.coordinates.row;
			List<PuzzlePieceDestroyed> destroyed = new List<PuzzlePieceDestroyed>();
			ZEventSystem.EventDelegate<PuzzlePieceDestroyed> onDestroyed = e => destroyed.Add(e);
			ZEventSystem.AddListener(beforeOperations);
			ZEventSystem.AddListener(onDestroyed);
			try
			{
				board.Swipe(move.m_crFrom, move.m_crTo);
				StandIn.RunFrames(100);
			}
			finally
			{
				ZEventSystem.RemoveListener(beforeOperations);
				ZEventSystem.RemoveListener(onDestroyed);
			}

			Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			if (nRowBefore == 0)
			{
				Assert.Contains(destroyed, e => e.pp == climber && e.type == PuzzlePieceDestroyed.types.climberExited);
			}
			else
			{
				Assert.Equal(nRowBefore - 1, climber.coordinates.row);
				Assert.Same(climber, board.Puzzle.GetPiece(climber.coordinates));
			}
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void AClimberStaysPutUntilThePlayerMoves()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PuzzlePiece climber;
			PutClimberOnTop(board, out climber);
			CRPair cr = climber.coordinates;

			StandIn.RunFrames(300);

			Assert.Equal(cr, climber.coordinates);
			Assert.Same(climber, board.Puzzle.GetPiece(cr));
		}
	}
}

/*
 * Finds matches and possible moves on a match-three board by reducing each row and column to runs
 * of like pieces and combining those runs into shaped match blocks. Board state comes from a
 * CSimpleBoard snapshot of spot flags or, when none is given, straight from the Puzzle, with any
 * pending test swap or fill applied on read. A test applies a swap or fill, rebuilds the affected
 * row and column lines, turns the lines into pooled CSpan objects, builds and ranks candidate
 * blocks, and filters them so no cell is claimed twice. It then undoes the test and rebuilds the
 * same lines. BuildPotentialMatches spreads a whole-board scan of swaps over several calls, then
 * adds merge and tap moves and sorts the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using leash.core.logging;

namespace MatchThree
{
	/// <summary>
	/// Holds one set of cached span lines, a span pool and test-state fields, so one instance runs
	/// one test at a time. Start and End calls for swap and fill tests must be paired, because a
	/// second Start before its End overwrites the saved coordinates.
	/// </summary>
	public class CBoardAnalyzer
	{
		/// <summary>
		/// Length of each SpanLine buffer. Spans are stored as triples with -1 written after the
		/// last one, and a stored span covers at least two cells, so a line of n cells needs at
		/// most n/2 triples. The 81 slots hold 26 triples plus the terminator.
		/// </summary>
		private const int MAX_SPANS_PER_LINE = 81;
		/// <summary>
		/// Slots per stored span: start position, end position and piece type.
		/// </summary>
		private const int SPAN_LINE_STRIDE = 3;
		private const int INITIAL_SPAN_CAPACITY = 128;
		/// <summary>
		/// Number of CSpan objects created up front; GetNewSpan never adds more, so one
		/// BuildSpanLists call may hand out at most this many.
		/// </summary>
		private const int INITIAL_SPAN_POOL_CAPACITY = 2048;

		private int m_nColumns;
		private int m_nRows;
		private Puzzle m_pPuzzle;

		/// <summary>
		/// Pending swap seen by GetPiece when no simple board is given; a read at either coordinate
		/// returns the other coordinate's piece.
		/// </summary>
		private bool m_bSwapTest;
		private CRPair m_crSwapFrom;
		private CRPair m_crSwapTo;

		/// <summary>
		/// Pending fill seen by GetPiece without a simple board: the fill spot reads as
		/// m_ppFillTest.
		/// </summary>
		private bool m_bFillTest;
		private CRPair m_crFillSpot;
		private PuzzlePiece m_ppFillTest;

		/// <summary>
		/// Set once BuildPotentialMatches finishes a pass; m_nCurrPotentialMatchIndex is the next
		/// board spot that pass will test.
		/// </summary>
		private bool m_bPotentialMatchesReady;
		private int m_nCurrPotentialMatchIndex;
		private List<CPotentialMatch> m_pPotentialMatches = new List<CPotentialMatch>();

		/// <summary>
		/// True when the next BuildPotentialMatches call must rebuild every span line first; it is
		/// set again when a pass ends, so the following pass starts from fresh lines.
		/// </summary>
		private bool m_NeedToBuildSpans = true;

		/// <summary>
		/// One encoded span line per row and per column, rebuilt line by line as tests change cells
		/// and decoded by BuildSpanLists and the CalcHas methods.
		/// </summary>
		private SpanLine[] m_pRowSpanLines;
		private SpanLine[] m_pColSpanLines;

		/// <summary>
		/// CSpan views of the row and column lines in the visible window, filled from the pool by
		/// BuildSpanLists and reset on each call.
		/// </summary>
		private List<CSpan> m_pHorzSpans = new List<CSpan>(INITIAL_SPAN_CAPACITY);
		private List<CSpan> m_pVertSpans = new List<CSpan>(INITIAL_SPAN_CAPACITY);
		private List<CSpan> m_pSpanPool;
		private int m_nCurrSpanPoolIndex;

		private int m_nNumSpots;
		/// <summary>
		/// Per-cell claim flags for FilterMatchBlocks, indexed row * columns + column.
		/// </summary>
		private bool[] m_spotUsed;

		/// <summary>
		/// All candidate blocks from the last BuildMatchBlocks, overlapping one another, before
		/// filtering.
		/// </summary>
		private List<CMatchBlock> m_pMatchBlocks = new List<CMatchBlock>();

		public CBoardAnalyzer(
			int nRows,
			int nColumns,
			Puzzle pPuzzle)
		{
			m_nColumns = nColumns;
			m_nRows = nRows;
			m_pPuzzle = pPuzzle;

			// Sizes the span lines and spot flags from nRows and nColumns, so the analyzer stays
			// tied to these dimensions.
			InitMatchData();
		}

		// Simple Board --> For AI Simulation

		public class CSimpleSpot
		{
			private enum EFlags : byte
			{
				Valid = 0x01,
				Blocked = 0x02,
				Combo = 0x02,
				MatchAll = 0x02,
				Moveable = 0x02,
				Moving = 0x02,
			}

			/// <summary>
			/// Snapshot of one board cell for the simple board: the piece reference plus copied
			/// flags. Tests swap or overwrite these spots, not the live board spots.
			/// </summary>
			public PuzzlePiece m_pp;
			public PuzzlePiece.eMatchingTypes m_eMatchingType;
			public PuzzlePiece.eMatchingPieceType m_eMatchingPieceType;
			public FillTrace m_pPotentialFillTrace;
			/// <summary>
			/// One bit per piece type that a pending refill could produce; 0 means no fill data,
			/// and ~0 means any type.
			/// </summary>
			private int m_nPotentialFillMask;

			public bool m_bIsValid;
			public bool m_bIsBlocked;
			public bool m_bIsComboPiece;
			public bool m_bIsMatchAllPiece;
			public bool m_bIsTapToActivate;
			public bool m_bIsMoveable;
			public bool m_bIsMoving;
			public bool m_bIsEncased;

			/// <summary>
			/// These properties are set only while TestSetup.IsSimulating; otherwise they keep the
			/// constructor defaults.
			/// </summary>
			public int BreakableWall { get; private set; }

			public int BoardRevealUnder { get; private set; }

			public int BoardRevealOver { get; private set; }

			public int Cage { get; private set; }

			public int TileSpread { get; private set; }

			public bool IsDropCollector { get; private set; }

			public bool IsCoveringRevealArea { get; private set; }

			public bool IsOffBoard { get; private set; }

			public bool IsScrollClipped { get; private set; }

			public bool IsChainBlocked { get; private set; }

			public bool IsMoveable { get; private set; }

			/// <summary>
			/// Set only while simulating. After a swap test the spot object sits at another index
			/// but keeps these coordinates.
			/// </summary>
			public CRPair Coords { get; private set; }

			public CSimpleSpot()
			{
				BreakableWall = 0;
				BoardRevealUnder = 0;
				BoardRevealOver = 0;
				Cage = 0;
				TileSpread = 0;
				IsDropCollector = false;
				IsCoveringRevealArea = false;
				IsOffBoard = false;
				IsScrollClipped = false;
				IsChainBlocked = false;
				IsMoveable = false;
			}

			public void SetFromBoardSpot(BoardSpot bs)
			{
				// Piece fields are read first; the lines below then take the blocked, movable and
				// encased flags from the board spot itself.
				SetFromPuzzlePiece(bs.puzzlePiece);
				m_bIsBlocked = bs.blocked;
				m_bIsMoveable = bs.moveable;
				m_bIsEncased = bs.encased;

				if(TestSetup.IsSimulating)
				{
					Coords = bs.coordinates;

					BreakableWall = bs.m_Block;
					BoardRevealUnder = bs.m_Jelly;
					BoardRevealOver = bs.m_LockWall;
					Cage = bs.m_Case;
					// A spot without a SquirrelWall counts zero required hits.
					TileSpread = bs.SquirrelWall != null? bs.SquirrelWall.GetRequiredHits() : 0;
					IsDropCollector = bs.m_Basket > 0;
					IsOffBoard = bs.offBoard;
					IsScrollClipped = bs.isScrollClipped;
					IsChainBlocked = bs.isChainBlock;
					IsMoveable = bs.moveable;

					IsCoveringRevealArea = Puzzle.@get.m_pBoardRevealManager != null && Puzzle.@get.m_pBoardRevealManager.IsCoordinateHoldingReveal(bs.coordinates);
				}
			}

			public void SetFromPuzzlePiece(PuzzlePiece pp)
			{
				// Clears fill data from any earlier call, so SetFromPotentialFillData must come
				// after this one to add a mask.
				m_pPotentialFillTrace = null;
				m_nPotentialFillMask = 0;
				m_pp = pp;
				// A spot is usable only with an available piece that is not scroll clipped. When
				// pp is null the matching type and other piece fields keep their previous values;
				// m_bIsValid being false is what makes the board's tests reject the spot first.
				m_bIsValid = (m_pp != null && m_pp.IsAvailable);
				if(m_bIsValid)
				{
					m_bIsValid &= !m_pp.isScrollClipped;
				}
				if(m_pp != null)
				{
					m_eMatchingType = m_pp.m_MatchingType;
					m_eMatchingPieceType = m_pp.m_MatchingPieceType;
					m_bIsComboPiece = m_pp.IsComboPiece;
					m_bIsMatchAllPiece = m_pp.IsMatchAllPiece;
					m_bIsTapToActivate = m_pp.IsTapToActivate;
					// A piece still animating into place counts as moving.
					m_bIsMoving = m_pp.IsMoving || m_pp.IsAnimatingTo;
				}
			}

			/// <summary>
			/// ORs in one bit per matching piece type the set can spawn, and a multimatching entry
			/// sets every bit. The spot becomes valid and reads as matching even without a piece.
			/// The mask is not cleared here. Example: a set holding types 1 and 3 gives mask
			/// 0b1010.
			/// </summary>
			public void SetFromPotentialFillData(FillTrace pFillTrace, PieceSetData pPSD)
			{
				m_pPotentialFillTrace = pFillTrace;
				foreach(KeyValuePair<PiecePrefabInfo, float> entry in pPSD.normalizedSet)
				{
					PuzzlePiece pp = entry.Key.m_pPuzzlePiece;
					switch (pp.m_MatchingType)
					{
					case PuzzlePiece.eMatchingTypes.matching:
						m_bIsValid = true;
						m_eMatchingType = PuzzlePiece.eMatchingTypes.matching;
						m_nPotentialFillMask |= 1 << (int)pp.m_MatchingPieceType;
						break;
					case PuzzlePiece.eMatchingTypes.multimatching:
						m_bIsValid = true;
						m_eMatchingType = PuzzlePiece.eMatchingTypes.matching;
						m_nPotentialFillMask = ~0;
						break;
					case PuzzlePiece.eMatchingTypes.nonmatching:
						break;
					}
				}
			}

			/// <summary>
			/// When both spots have fill masks they match if they share a bit; otherwise the other
			/// spot's real piece is checked against this mask. Example: mask 0b1010 against a
			/// matching piece of type 3 tests bit 0b1000 and succeeds. A spot without fill data
			/// never matches here.
			/// </summary>
			public bool CanPotentialFillMatchOther(CSimpleSpot pOther)
			{
				if (m_nPotentialFillMask != 0)
				{
					if (pOther.m_nPotentialFillMask != 0)
					{
						return (m_nPotentialFillMask & pOther.m_nPotentialFillMask) != 0;
					}
					switch (pOther.m_eMatchingType)
					{
					case PuzzlePiece.eMatchingTypes.matching:
						return ((m_nPotentialFillMask & 1 << (int)pOther.m_eMatchingPieceType) != 0);
					case PuzzlePiece.eMatchingTypes.multimatching:
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// True only when fill data exists and includes the bit for eMatchType.
			/// </summary>
			public bool CanPotentialFillMatchType(PuzzlePiece.eMatchingPieceType eMatchType)
			{
				return m_nPotentialFillMask != 0 && (m_nPotentialFillMask & (1 << (int)eMatchType)) != 0;
			}
		}

		/// <summary>
		/// Grid of CSimpleSpot stored row-major in the same index order as Puzzle.board, which
		/// UpdateSpot relies on. Swap and fill tests edit this copy and undo themselves.
		/// </summary>
		public class CSimpleBoard
		{
			public int m_nNumColumns;
			public int m_nNumRows;
			public int m_nNumSpots;
			public CSimpleSpot[] m_pSpots;

			/// <summary>
			/// Index pair of the applied swap test, reverted by EndSwapTest.
			/// </summary>
			private bool m_bSwapTest;
			private int m_nSwapFromIndex;
			private int m_nSwapToIndex;

			private bool m_bFillTest;
			private int m_nFillIndex;

			public CSimpleBoard()
			{
			}

			private static readonly leash.core.logging.LogEmitter s_Log = new leash.core.logging.LogEmitter(leash.core.logging.LogGroups.Game, 
					"CBoardAnalyzer.CSimpleBoard");

			/// <summary>
			/// Sizes the grid from the puzzle and copies every spot; Fill alone reuses the existing
			/// array, so a size change needs Build again.
			/// </summary>
			public void Build(Puzzle pPuzzle)
			{
				m_nNumRows = pPuzzle.rows;
				m_nNumColumns = pPuzzle.cols;
				m_nNumSpots = m_nNumRows * m_nNumColumns;
				m_pSpots = new CSimpleSpot[m_nNumSpots];
				for(int i=0; i<m_nNumSpots; i++)
				{
					CSimpleSpot pSpot = new CSimpleSpot();
					m_pSpots[i] = pSpot;
				}

				Fill(pPuzzle);
			}

			public void Fill(Puzzle pPuzzle)
			{
				for(int i=0; i<m_nNumSpots; i++)
				{
					UpdateSpot(i, pPuzzle);
				}
			}

			public void UpdateSpot(CRPair cr, Puzzle pPuzzle)
			{
				int nIndex = CalcIndex(cr);
				UpdateSpot(nIndex, pPuzzle);
			}

			private void UpdateSpot(int nIndex, Puzzle pPuzzle)
			{
				CSimpleSpot pSpot = m_pSpots[nIndex];
				// Reads the board spot at the same flat index, which only lines up when
				// Puzzle.board uses the row * columns + column order.
				BoardSpot bs = pPuzzle.board[nIndex];
				pSpot.SetFromBoardSpot(bs);
			}

			public int CalcIndex(CRPair cr)
			{
				// Example: with 8 columns, row 2 column 3 gives index 19. An off-board coordinate
				// can still land inside the array, so callers check OnBoard first.
				return (cr.row * m_nNumColumns) + cr.col;
			}
			
			public int CalcIndex(int nCol, int nRow)
			{
				return (nRow * m_nNumColumns) + nCol;
			}

			public bool OnBoard(int nCol, int nRow)
			{
				return (nRow < m_nNumRows && nCol < m_nNumColumns && nRow >= 0 && nCol >= 0);
			}

			public bool OnBoard(CRPair cr)
			{
				return (cr.row < m_nNumRows && cr.col < m_nNumColumns && cr.row >= 0 && cr.col >= 0);
			}

			/// <summary>
			/// Stricter than CanPiecesSwapWhenStopped: both pieces must also be at rest.
			/// </summary>
			public bool CanPiecesSwap(int nIndex0, int nIndex1)
			{
				CSimpleSpot s0 = m_pSpots[nIndex0];
				CSimpleSpot s1 = m_pSpots[nIndex1];

				if (!CanPiecesSwapWhenStopped(nIndex0, nIndex1))
					return false;

				if (s0.m_bIsMoving || s1.m_bIsMoving)
					return false;

				return true;
			}

			public bool CanPiecesSwapWhenStopped(int nIndex0, int nIndex1)
			{
				CSimpleSpot s0 = m_pSpots[nIndex0];
				CSimpleSpot s1 = m_pSpots[nIndex1];

				if (!s0.m_bIsValid || !s1.m_bIsValid || s0.m_bIsBlocked || s1.m_bIsBlocked || !s0.m_bIsMoveable || !s1.m_bIsMoveable)
					return false;

				return true;
			}

			/// <summary>
			/// The checks run in order: an unusable or blocked spot fails, moving pieces fail
			/// unless allowed, a nonmatching piece fails, and a multimatching piece matches any
			/// remaining piece. Otherwise the two piece types must be equal and not none.
			/// </summary>
			public bool DoPiecesMatch(int nIndex0, int nIndex1, bool bAllowMovingPieces)
			{
				CSimpleSpot s0 = m_pSpots[nIndex0];
				CSimpleSpot s1 = m_pSpots[nIndex1];

				if (!s0.m_bIsValid || !s1.m_bIsValid || s0.m_bIsBlocked || s1.m_bIsBlocked)
				{
					return false;
				}

				if (!bAllowMovingPieces)
				{
					if (s0.m_bIsMoving || s1.m_bIsMoving)
						return false;
				}

				PuzzlePiece.eMatchingTypes eMatchingType0 = s0.m_eMatchingType;
				PuzzlePiece.eMatchingTypes eMatchingType1 = s1.m_eMatchingType;

				if (eMatchingType0 == PuzzlePiece.eMatchingTypes.nonmatching ||
					eMatchingType1 == PuzzlePiece.eMatchingTypes.nonmatching)
				{
					return false;
				}

				if (eMatchingType0 == PuzzlePiece.eMatchingTypes.multimatching || 
					eMatchingType1 == PuzzlePiece.eMatchingTypes.multimatching)
				{
					return true;
				}

				PuzzlePiece.eMatchingPieceType eMatchingPieceType0 = s0.m_eMatchingPieceType;
				PuzzlePiece.eMatchingPieceType eMatchingPieceType1 = s1.m_eMatchingPieceType;

				if (eMatchingPieceType0 == eMatchingPieceType1 && 
					eMatchingPieceType0 != PuzzlePiece.eMatchingPieceType.none && 
					eMatchingPieceType1 != PuzzlePiece.eMatchingPieceType.none)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Same rules as DoPiecesMatch, with a piece type standing in for the second spot.
			/// </summary>
			public bool DoesPieceMatch(PuzzlePiece.eMatchingPieceType eType, int nIndex, bool bAllowMoving)
			{
				CSimpleSpot pSpot = m_pSpots[nIndex];
				if (!pSpot.m_bIsValid || pSpot.m_bIsBlocked)
				{
					return false;
				}

				if(!bAllowMoving)
				{
					if(pSpot.m_bIsMoving)
						return false;
				}

				switch(pSpot.m_eMatchingType)
				{
				case PuzzlePiece.eMatchingTypes.nonmatching:
					return false;
				case PuzzlePiece.eMatchingTypes.multimatching:
					return true;
				default:
					{
					PuzzlePiece.eMatchingPieceType eMatchingPieceType = pSpot.m_eMatchingPieceType;
					return 
						eMatchingPieceType == eType && 
						eMatchingPieceType != PuzzlePiece.eMatchingPieceType.none && 
						eType != PuzzlePiece.eMatchingPieceType.none;
					}
				}
			}

			/// <summary>
			/// A merge needs both spots usable, still and not encased, at least one of them
			/// movable, and neither piece nonmatching. It then succeeds for two combo pieces or
			/// when either piece is a match-all piece.
			/// </summary>
			public bool CanPiecesMerge(int nIndex0, int nIndex1)
			{
				CSimpleSpot s0 = m_pSpots[nIndex0];
				CSimpleSpot s1 = m_pSpots[nIndex1];

				if (!s0.m_bIsValid || !s1.m_bIsValid || s0.m_bIsBlocked || s1.m_bIsBlocked || s0.m_bIsMoving || s1.m_bIsMoving || s0.m_bIsEncased || s1.m_bIsEncased || (!s0.m_bIsMoveable && !s1.m_bIsMoveable))
					return false;

				PuzzlePiece.eMatchingTypes eMatchingType0 = s0.m_eMatchingType;
				PuzzlePiece.eMatchingTypes eMatchingType1 = s1.m_eMatchingType;

				if (eMatchingType0 == PuzzlePiece.eMatchingTypes.nonmatching ||
				    eMatchingType1 == PuzzlePiece.eMatchingTypes.nonmatching)
				{
					return false;
				}

				if (s0.m_bIsComboPiece && s1.m_bIsComboPiece)
				{
					return true;
				}

				if (s0.m_bIsMatchAllPiece || s1.m_bIsMatchAllPiece)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// Exchanges the spot objects themselves, so every flag and piece moves with them;
			/// EndSwapTest repeats the exchange to restore the grid.
			/// </summary>
			public void StartSwapTest(CRPair crFrom, CRPair crTo)
			{
				m_nSwapFromIndex = CalcIndex(crFrom);
				m_nSwapToIndex = CalcIndex(crTo);

				CSimpleSpot pSpot = m_pSpots[m_nSwapToIndex];
				m_pSpots[m_nSwapToIndex] = m_pSpots[m_nSwapFromIndex];
				m_pSpots[m_nSwapFromIndex] = pSpot;

				m_bSwapTest = true;
			}

			/// <summary>
			/// Does nothing without a pending swap, so an unmatched call changes nothing.
			/// </summary>
			public void EndSwapTest()
			{
				if (m_bSwapTest)
				{
					CSimpleSpot pSpot = m_pSpots[m_nSwapToIndex];
					m_pSpots[m_nSwapToIndex] = m_pSpots[m_nSwapFromIndex];
					m_pSpots[m_nSwapFromIndex] = pSpot;

					m_bSwapTest = false;
				}
			}

			/// <summary>
			/// Overwrites the spot's piece data with the fill piece; EndFillTest then sets the spot
			/// to no piece rather than restoring what it held before.
			/// </summary>
			public void StartFillTest(CRPair cr, PuzzlePiece pFillPiece)
			{
				m_nFillIndex = CalcIndex(cr);
				m_pSpots[m_nFillIndex].SetFromPuzzlePiece(pFillPiece);
				m_bFillTest = true;
			}
			
			public void EndFillTest()
			{
				if (m_bFillTest)
				{
					m_pSpots[m_nFillIndex].SetFromPuzzlePiece(null);
					m_bFillTest = false;
				}
			}

			/// <summary>
			/// Yields spots from crFrom to crTo inclusive, in either direction. Example: column 4
			/// from row 5 to row 2 steps by -1 and yields rows 5, 4, 3, 2. When both coordinates
			/// are equal the step is 0, the loop test fails at once and nothing is yielded.
			/// Coordinates sharing neither a row nor a column only log a warning.
			/// </summary>
			public IEnumerable<CSimpleSpot> GetSimpleSpotSpan(CRPair crFrom, CRPair crTo)
			{
				if(crFrom.col == crTo.col)
				{
					int increment = Math.Sign(crTo.row - crFrom.row);
					for(int row = crFrom.row; row != (crTo.row + increment); row += increment)
					{
						int index = CalcIndex(crFrom.col, row);
						if(index >= 0 && index < m_pSpots.Length)
						{
							yield return m_pSpots[index];
						}
					}
				}
				else if(crFrom.row == crTo.row)
				{
					int increment = Math.Sign(crTo.col - crFrom.col);
					for(int col = crFrom.col; col != (crTo.col + increment); col += increment)
					{
						int index = CalcIndex(col, crFrom.row);
						if(index >= 0 && index < m_pSpots.Length)
						{
							yield return m_pSpots[index];
						}
					}
				}
				else
				{
					s_Log.Warning(nameof(GetSimpleSpotSpan), "CRPairs must be axis aligned");
				}
				
				yield break;
			}

			/// <summary>
			/// Returns null for coordinates off the grid.
			/// </summary>
			public CSimpleSpot GetSimpleSpot(int row, int col)
			{
				if (OnBoard(col, row))
				{
					int nIndex = CalcIndex(col, row);
					
					return m_pSpots[nIndex];
				}

				return null;
			}
		}

		/// <summary>
		/// Builds a fresh snapshot of the analyzer's own puzzle.
		/// </summary>
		public CSimpleBoard CreateSimpleBoard()
		{
			CSimpleBoard pBoard = new CSimpleBoard();
			pBoard.Build(m_pPuzzle);

			return pBoard;
		}

		/// <summary>
		/// One candidate move: either a swap with its filtered match blocks, or a merge or tap
		/// flagged by m_bMerge or m_bTap with no blocks. For a tap, m_crFrom equals m_crTo.
		/// </summary>
		public class CPotentialMatch
		{
			public CRPair m_crFrom;
			public CRPair m_crTo;
			public List<CMatchBlock> m_pBlocks = null;
			public bool m_bMerge;
			public bool m_bTap;

			public CPotentialMatch(CRPair crFrom, CRPair crTo, List<CMatchBlock> pBlocks)
			{				
				m_crFrom = crFrom;
				m_crTo = crTo;
				m_pBlocks = pBlocks;
				m_bMerge = false;
				m_bTap = false;
			}

			/// <summary>
			/// Shares the source's block list rather than copying it, and starts with the merge and
			/// tap flags cleared whatever the source had.
			/// </summary>
			public CPotentialMatch(CPotentialMatch pMatch)
			{				
				m_crFrom = pMatch.m_crFrom;
				m_crTo = pMatch.m_crTo;
				m_pBlocks = pMatch.m_pBlocks;
				m_bMerge = false;
				m_bTap = false;
			}

			/// <summary>
			/// What the swap's match blocks are worth for a hint; null for a merge or a tap (no blocks).
			/// </summary>
			public CPotentialMatchBlocks pMatches
			{
				get { return (m_pBlocks != null) ? new CPotentialMatchBlocks(m_pBlocks) : null; }
			}
		}

		/// <summary>
		/// The match blocks a potential swap makes: p1 a plain match of 3, p2 a match making a line clear,
		/// p3 one making a bomb or an AI targeter, p4 one making a color bomb or changer (null when none).
		/// </summary>
		public class CPotentialMatchBlocks
		{
			public CMatchBlock p1;
			public CMatchBlock p2;
			public CMatchBlock p3;
			public CMatchBlock p4;

			private List<CMatchBlock> m_pBlocks;

			/// <summary>
			/// Keeps the first block seen in each category. When the list comes from
			/// FilterMatchBlocks it is already ranked, so each slot holds that category's
			/// highest-ranked block.
			/// </summary>
			public CPotentialMatchBlocks(List<CMatchBlock> pBlocks)
			{
				m_pBlocks = pBlocks;
				foreach(CMatchBlock pBlock in pBlocks)
				{
					switch(pBlock.m_eMatchType)
					{
						case EMatchType.Match_3:
							p1 = p1 ?? pBlock;
							break;
						case EMatchType.Match_4_Row:
						case EMatchType.Match_4_Col:
							p2 = p2 ?? pBlock;
							break;
						case EMatchType.Match_5:
						case EMatchType.Match_5_Plus:
							p4 = p4 ?? pBlock;
							break;
						case EMatchType.None:
							break;
						default:
							p3 = p3 ?? pBlock;
							break;
					}
				}
			}

			/// <summary>
			/// The number of matched pieces whose type is one of the objective types.
			/// </summary>
			public int calcObjectiveMatchIntersections(HashSet<Objective.Types> pObjectiveTypes)
			{
				// Sums m_nCount of each block whose piece type maps to one of the objective types;
				// a null set gives 0. A cell shared by two spans of one block counts twice.
				int nCount = 0;
				foreach(CMatchBlock pBlock in m_pBlocks)
				{
					if(pObjectiveTypes != null && pObjectiveTypes.Contains(Puzzle.MatchingPieceTypeToObjectiveType(pBlock.m_ePieceType)))
					{
						nCount += pBlock.m_nCount;
					}
				}
				return nCount;
			}

			/// <summary>
			/// Whether a matched piece lies in a positive score zone.
			/// </summary>
			public bool hasScoreZoneIntersections()
			{
				// Walks every cell of every span and stops at the first cell that lies in a
				// positive zone.
				foreach(CMatchBlock pBlock in m_pBlocks)
				{
					foreach(CSpan pSpan in pBlock.m_pSpanList)
					{
						CRPair cr;
						for(cr.row = pSpan.m_oStart.row; cr.row <= pSpan.m_oEnd.row; cr.row++)
						{
							for(cr.col = pSpan.m_oStart.col; cr.col <= pSpan.m_oEnd.col; cr.col++)
							{
								if(ScoreZone.IsInAnyZone(cr) == ScoreZone.Mode.Positive)
								{
									return true;
								}
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// A new SpanLine is all zeros, which decodes as a span starting at 0. Lines must therefore
		/// be built by BuildSpans or BuildSpansForRowOrColumn before anything reads them.
		/// </summary>
		public void InitMatchData()
		{
			m_pRowSpanLines = new SpanLine[m_nRows];
			for(int nRow=0; nRow<m_nRows; nRow++)
			{
				m_pRowSpanLines[nRow] = new SpanLine();
			}
			m_pColSpanLines = new SpanLine[m_nColumns];
			for(int nCol=0; nCol<m_nColumns; nCol++)
			{
				m_pColSpanLines[nCol] = new SpanLine();
			}

			m_pHorzSpans = new List<CSpan>(INITIAL_SPAN_CAPACITY);
			m_pVertSpans = new List<CSpan>(INITIAL_SPAN_CAPACITY);

			m_nCurrSpanPoolIndex = 0;
			// Creates every pool entry now, so GetNewSpan only hands out existing objects.
			m_pSpanPool = new List<CSpan>(INITIAL_SPAN_POOL_CAPACITY);
			for(int i=0; i<INITIAL_SPAN_POOL_CAPACITY; i++)
			{
				CSpan pSpan = new CSpan();
				m_pSpanPool.Add(pSpan);
			}

			m_nNumSpots = m_nRows * m_nColumns;
			m_spotUsed = new bool[m_nNumSpots];
		}

		/// <summary>
		/// Starts a new pass. BuildPotentialMatches resumes from m_nCurrPotentialMatchIndex, so
		/// without this reset a finished pass runs its finishing step again on the next call.
		/// </summary>
		public void ClearPotentialMatches()
		{
			m_bPotentialMatchesReady = false;
			m_pPotentialMatches.Clear();
			m_nCurrPotentialMatchIndex = 0;
		}

		public bool ArePotentialMatchesReady()
		{
			return m_bPotentialMatchesReady;
		}

		/// <summary>
		/// Null until a pass finishes; the list returned is the analyzer's own and is emptied by
		/// ClearPotentialMatches.
		/// </summary>
		public List<CPotentialMatch> GetPotentialMatches()
		{
			if(!m_bPotentialMatchesReady)
				return null;

			return m_pPotentialMatches;
		}

		/// <summary>
		/// Tests up to nNum board spots per call, each one swapped with its lower and right
		/// neighbour, so a full scan can span many calls. When every spot is done it appends merges
		/// and taps, sorts, and marks the results ready. Example: on a 9 by 9 board with nNum 20,
		/// the fifth call tests spot 80 and then finishes. The pass reads span lines built at its
		/// start and relies on each swap test restoring them.
		/// </summary>
		public void BuildPotentialMatches(int nNum, CSimpleBoard pBoard, bool bAllowMovingPieces = false, bool bCalcMergesAndTaps = true)
		{
			if (TestSetup.IsSimulating)
			{
				// While simulating, the per-call budget comes from the simulation setup instead of
				// nNum.
				nNum = TestSetup.SimSetup.m_SimMatchesPerFrame;
			}

			if(m_NeedToBuildSpans)
			{
				BuildSpans(pBoard, true);
				m_NeedToBuildSpans = false;
			}
		
			int nTotalPieces = m_pPuzzle.cols * m_pPuzzle.rows;
			for(int i=0; i<nNum; i++)
			{
				if(m_nCurrPotentialMatchIndex >= nTotalPieces)
				{
					if(bCalcMergesAndTaps)
					{
						if(pBoard != null)
						{
							CalcPotentialMerges(pBoard, m_pPotentialMatches);
						}
						
						if(pBoard != null)
						{
							CalcPotentialTaps(pBoard, m_pPotentialMatches);
						}	
					}

					m_bPotentialMatchesReady = true;
					m_NeedToBuildSpans = true;
					// Entries without blocks, which are merges and taps, sort ahead of swaps.
					// Swaps are ordered by their first block's match type, higher enum value
					// first, and then by block count, more blocks first. The first block is the
					// top-ranked one left by FilterMatchBlocks.
					m_pPotentialMatches.Sort((CPotentialMatch a, CPotentialMatch b) =>
					                         {
						bool nullA = a.m_pBlocks == null;
						bool nullB = b.m_pBlocks == null;

						if (nullA || nullB)
						{
							return 
							    (nullA && nullB) ? 0 : 
							    (!nullA) ? 1 : -1; 
						}
						
						bool tapA = a.m_bTap;
						bool tapB = b.m_bTap;

						if (tapA || tapB)
						{
							return 
								(tapA && tapB) ? 0 : 
								(!tapA) ? -1 : 1; 
						}
						
						
						EMatchType matchTypeA = a.m_pBlocks[0].m_eMatchType;
						EMatchType matchTypeB = b.m_pBlocks[0].m_eMatchType;

						if (matchTypeA == matchTypeB)
						{
							int cA = a.m_pBlocks.Count;
							int cB = b.m_pBlocks.Count;

							return (cA == cB) ? 0 : (cA <= cB) ? 1 : -1;
						}
						
						return ((int)matchTypeA <= (int)matchTypeB) ? 1 : -1;
					});
					break;
				}

				// Swaps only go down and right, which covers each adjacent pair once.
				BoardSpot bs = m_pPuzzle.GetBoardSpot(m_nCurrPotentialMatchIndex);
				CPotentialMatch pm = BuildPotentialMatchForBoardSpotSwap(bs, CRPair.eRelatives.bottom, pBoard, bAllowMovingPieces);
				if(pm != null)
				{
					m_pPotentialMatches.Add(pm);
				}
				pm = BuildPotentialMatchForBoardSpotSwap(bs, CRPair.eRelatives.right, pBoard, bAllowMovingPieces);
				if(pm != null)
				{
					m_pPotentialMatches.Add(pm);
				}

				m_nCurrPotentialMatchIndex++;
			}
		}

		//------------------------
		// PotentialMatches Tests
		//------------------------
		public bool CalcHasPotentialMatches(CSimpleBoard pBoard, bool bAllowMovingPieces = false)
		{
			// Stops at the first swap that produces a match; swaps that leave the grid are turned
			// away by CanSwap inside CalcHasMatchesAfterSwap.
			CRPair cr = new CRPair(0, 0);
			int nRowCount = m_pPuzzle.rows;
			int nColCount = m_pPuzzle.cols;

			CRPair crDirRight = CRPair.GetRelative(CRPair.eRelatives.right);
			CRPair crDirBottom = CRPair.GetRelative(CRPair.eRelatives.bottom);

			for(cr.row=0; cr.row<nRowCount; cr.row++)
			{
				for(cr.col=0; cr.col<nColCount; cr.col++)
				{
					if(CalcHasMatchesAfterSwap(cr, cr + crDirRight, pBoard))
						return true;
					if(CalcHasMatchesAfterSwap(cr, cr + crDirBottom, pBoard))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Applies the fill, rebuilds that cell's row and column lines, tries every swap, then
		/// undoes the fill and rebuilds the same lines. Each swap test also rebuilds and restores
		/// its own lines, so the cost grows with the whole board.
		/// </summary>
		public bool CalcHasPotentialMatchesAfterFill(CRPair cr, PuzzlePiece pFillPiece, CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			StartFillTest(cr, pFillPiece, pBoard);
			UpdateSpansForPiece(cr, pBoard, bAllowMovingPieces);
			bool bRet = CalcHasPotentialMatches(pBoard, bAllowMovingPieces);
			EndFillTest(pBoard);
			UpdateSpansForPiece(cr, pBoard, bAllowMovingPieces);

			return bRet;
		}

		/// <summary>
		/// Checks only whether the fill piece would match one orthogonal neighbour, not whether a
		/// full match forms. The fill test is ended on both return paths.
		/// </summary>
		public bool CalcFillMatchesNeighbor(CRPair cr, PuzzlePiece pFillPiece, CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			StartFillTest(cr, pFillPiece, pBoard);

			int nFillIndex = pBoard.CalcIndex(cr);

			for (int i = 0; i < CRPair.m_Sides.Count; i++)
			{
				CRPair crOther = cr + CRPair.m_Sides[i];
				if (pBoard.OnBoard(crOther))
				{
					int nOtherIndex = pBoard.CalcIndex(crOther);

					if (pBoard.DoPiecesMatch(nFillIndex, nOtherIndex, bAllowMovingPieces))
					{
						EndFillTest(pBoard);
						return true;
					}
				}
			}

			EndFillTest(pBoard);

			return false;
		}

		/// <summary>
		/// Looks within the visible window for a straight run of three or more in a row or column,
		/// or a 2x2 square made by runs in two adjacent rows. Two runs form a square when they
		/// share at least two columns. Example: columns 2..3 above columns 2..4 give 3-2=1 and
		/// 4-2=2, both at least 1, so true; columns 2..3 above columns 3..4 give 3-3=0 and fail.
		/// </summary>
		public bool CalcHasMatches(CSimpleBoard pBoard)
		{
			CRPair crTopLeft = Puzzle.get.TopLeftVisibleCell;
			int nStartRow = crTopLeft.row;
			int nEndRow = Mathf.Min(m_pPuzzle.rows, crTopLeft.row + Puzzle.VisibleRows);
			
			int nStartCol = crTopLeft.col;
			int nEndCol = Mathf.Min(m_pPuzzle.cols, crTopLeft.col + Puzzle.VisibleCols);

			for(int nRow=nStartRow; nRow<nEndRow; nRow++)
			{
				int nSpanIndex = 0;
				int nNextRow = nRow+1;
				// Each line holds triples of start, end and piece type, ended by a negative start.
				sbyte nSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex];
				while(nSpan >= 0)
				{
					sbyte nEndSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex+1];
					PuzzlePiece.eMatchingPieceType eSpanType = (PuzzlePiece.eMatchingPieceType) m_pRowSpanLines[nRow].m_spans[nSpanIndex+2];

					int nLength = nEndSpan - nSpan + 1;
					if (nLength >= 3)
						return true; //match 3

					if (nNextRow < nEndRow)
					{
						int nNextSpanIndex = 0;
						sbyte nNextSpan = m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex];
						while(nNextSpan >= 0)
						{
							sbyte nNextEndSpan = m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex + 1];
							PuzzlePiece.eMatchingPieceType eNextSpanType = (PuzzlePiece.eMatchingPieceType) m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex + 2];

							if (eSpanType == eNextSpanType && 
								nEndSpan - nNextSpan >= 1 && 
								nNextEndSpan - nSpan >= 1)
							{
								return true; //match 2x2
							}

							nNextSpanIndex += 3;
							nNextSpan = m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex];
						}
					}

					nSpanIndex += 3;
					nSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex];
				}
			}

			// Columns need only the straight check, because squares were already found from the
			// rows.
			for(int nCol=nStartCol; nCol<nEndCol; nCol++)
			{
				int nSpanIndex = 0;
				sbyte nSpan = m_pColSpanLines[nCol].m_spans[nSpanIndex];
				while(nSpan >= 0)
				{
					sbyte nEndSpan = m_pColSpanLines[nCol].m_spans[nSpanIndex+1];
					int nLength = nEndSpan - nSpan + 1;
					if (nLength >= 3)
						return true; //match 3

					nSpanIndex += 3;
					nSpan = m_pColSpanLines[nCol].m_spans[nSpanIndex];
				}
			}

			return false;
		}

		/// <summary>
		/// Like CalcHasMatches but counts only matches that cover crPair: a straight run of three
		/// through it, or a square among rows row-1 to row+1 whose runs include its column. The row
		/// and column lines must already reflect the state under test.
		/// </summary>
		public bool CalcHasMatchAtCoord(CSimpleBoard pBoard, CRPair crPair)
		{
			int row = crPair.row;
			int col = crPair.col;

			// horizontal span
			int nSpanIndex = 0;
			int nNextRow = row + 1;
			sbyte nSpan = m_pRowSpanLines[row].m_spans[nSpanIndex];
			while(nSpan >= 0)
			{
				sbyte nEndSpan = m_pRowSpanLines[row].m_spans[nSpanIndex + 1];
				int nLength = nEndSpan - nSpan + 1;

				if (nLength >= 3 && nSpan <= col && nEndSpan >= col)
				{
					return true;
				}

				nSpanIndex += 3;
				nSpan = m_pRowSpanLines[row].m_spans[nSpanIndex];
			}

			// vertical span
			nSpanIndex = 0;
			sbyte nColSpan = m_pColSpanLines[col].m_spans[nSpanIndex];
			while (nColSpan >= 0)
			{
				sbyte nColSpanEnd = m_pColSpanLines[col].m_spans[nSpanIndex + 1];
				int nColLength = (nColSpanEnd - nColSpan) + 1;
				if (nColLength >= 3 && nColSpan <= row && nColSpanEnd >= row)
				{
					return true;
				}

				nSpanIndex += 3;
				nColSpan = m_pColSpanLines[col].m_spans[nSpanIndex];
			}

			// Each of these rows is paired with the row below it, so the row above the cell is
			// paired with the cell's own row.
			int totalRows = m_pPuzzle.rows;
			int nearbyStart = Mathf.Max(0, row - 1);
			int nearbyEnd = Mathf.Min(totalRows - 1, row + 1);

			for(int nRow=nearbyStart; nRow<=nearbyEnd; nRow++)
			{
				nSpanIndex = 0;
				nNextRow = nRow + 1;
				nSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex];
				while(nSpan >= 0)
				{
					sbyte nEndSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex + 1];
					PuzzlePiece.eMatchingPieceType eSpanType = (PuzzlePiece.eMatchingPieceType)m_pRowSpanLines[nRow].m_spans[nSpanIndex + 2];

					if (nNextRow < totalRows)
					{
						int nNextSpanIndex = 0;
						sbyte nNextSpan = m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex];
						while (nNextSpan >= 0)
						{
							sbyte nNextEndSpan = m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex + 1];
							PuzzlePiece.eMatchingPieceType eNextSpanType = (PuzzlePiece.eMatchingPieceType)m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex + 2];

							if (eSpanType == eNextSpanType &&
								nEndSpan - nNextSpan >= 1 &&
								nNextEndSpan - nSpan >= 1)
							{
								if((nSpan <= col && nEndSpan >= col) || (nNextSpan <= col && nNextEndSpan >= col))
								{
									return true;
								}
							}

							nNextSpanIndex += 3;
							nNextSpan = m_pRowSpanLines[nNextRow].m_spans[nNextSpanIndex];
						}
					}

					nSpanIndex += 3;
					nSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex];
				}
			}

			return false;
		}


		/// <summary>
		/// Leaves the span lines as they were by rebuilding the cell's row and column again after
		/// the fill is undone.
		/// </summary>
		public bool CalcHasMatchesAfterFill(CRPair cr, PuzzlePiece pFillPiece, CSimpleBoard pBoard)
		{
			StartFillTest(cr, pFillPiece, pBoard);
			UpdateSpansForPiece(cr, pBoard, true);

			bool bHasMatches = CalcHasMatchAtCoord(pBoard, cr);

			EndFillTest(pBoard);
			UpdateSpansForPiece(cr, pBoard, true);

			return bHasMatches;
		}

		/// <summary>
		/// Decides whether eMatchType placed at oFillTestCoord would match, counting spots that
		/// hold or may be refilled with that type. It grows a run left and right, then up and down,
		/// counting the fill spot as one and stopping once three are reached. If neither run
		/// reaches three it tries 2x2 squares. On true pEarlyOtherSpotList holds the other spots
		/// found; on false it is empty. Example: matching spots at columns c-1 and c+1 reach a
		/// count of 3 in the first step.
		/// </summary>
		public bool CalcFillTestMatchSpots(CRPair oFillTestCoord, PuzzlePiece.eMatchingPieceType eMatchType, CSimpleBoard pBoard, List<CSimpleSpot> pEarlyOtherSpotList)
		{
			CRPair kCoord;
			CRPair oUpNeighbor = new CRPair(-1, -1);
			CRPair oDownNeighbor = new CRPair(-1, -1);
			CRPair oLeftNeighbor = new CRPair(-1, -1);
			CRPair oRightNeighbor = new CRPair(-1, -1);
			bool bFoundUpNeighbor = false;
			bool bFoundDownNeighbor = false;
			bool bFoundLeftNeighbor = false;
			bool bFoundRightNeighbor = false;
			int nMatchingCount;
			
			int nCol = oFillTestCoord.col;
			int nPrevColNeighbor = oFillTestCoord.col;
			
			kCoord.row = oFillTestCoord.row;
			pEarlyOtherSpotList.Clear();
			nMatchingCount = 1;

			bool checkColBefore = true;
			bool checkColAfter = true;
			// Each step extends whichever side is still matching by one cell, so each side stops
			// at its first spot that cannot match.
			while(true)			
			{
				if(checkColBefore)
				{
					checkColBefore = false;
					nPrevColNeighbor--;
					kCoord.col = nPrevColNeighbor;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							checkColBefore = true;
							pEarlyOtherSpotList.Add(pSimpleSpot);
							nMatchingCount++;
							if(!bFoundLeftNeighbor)
							{
								bFoundLeftNeighbor = true;
								oLeftNeighbor = kCoord;
							}
						}
					}
				}
				if(checkColAfter)
				{
					checkColAfter = false;
					nCol++;
					kCoord.col = nCol;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							checkColAfter = true;
							pEarlyOtherSpotList.Add(pSimpleSpot);
							nMatchingCount++;
							if(!bFoundRightNeighbor)
							{
								bFoundRightNeighbor = true;
								oRightNeighbor = kCoord;
							}
						}
					}
				}
				
				// Returns as soon as three are counted, so the list may hold only part of a longer
				// run.
				if (nMatchingCount >= 3)
				{
					return true;
				}
				if(!checkColBefore && !checkColAfter)
				{
					break;
				}
			}
			
			pEarlyOtherSpotList.Clear();
			nMatchingCount = 1;
			
			int nPrevRowNeighbor = oFillTestCoord.row;
			int nRow = oFillTestCoord.row;
			
			kCoord.col = oFillTestCoord.col;
			bool checkRowBefore = true;
			bool checkRowAfter = true;
			while(true)
			{
				if(checkRowBefore)
				{
					checkRowBefore = false;
					nPrevRowNeighbor--;
					kCoord.row = nPrevRowNeighbor;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							checkRowBefore = true;
							pEarlyOtherSpotList.Add(pSimpleSpot);
							nMatchingCount++;
							if(!bFoundUpNeighbor)
							{
								bFoundUpNeighbor = true;
								oUpNeighbor = kCoord;
							}
						}
					}
				}
				if(checkRowAfter)
				{
					checkRowAfter = false;
					nRow++;
					kCoord.row = nRow;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							checkRowAfter = true;
							pEarlyOtherSpotList.Add(pSimpleSpot);
							nMatchingCount++;
							if(!bFoundDownNeighbor)
							{
								bFoundDownNeighbor = true;
								oDownNeighbor = kCoord;
							}
						}
					}
				}
				
				
				if (nMatchingCount >= 3)
				{
					return true;
				}
				if(!checkRowBefore && !checkRowAfter)
				{
					break;
				}
			}
			
			// For squares only the immediate neighbours matter. The first spot found on each side
			// is always the adjacent one, because each walk stops at its first mismatch.
			pEarlyOtherSpotList.Clear();
			
			
			// Each square needs two neighbours and the diagonal spot between them, and those three
			// go into the list.
			if (bFoundUpNeighbor)
			{
				if (bFoundLeftNeighbor)
				{
					kCoord.col = oFillTestCoord.col - 1;
					kCoord.row = oFillTestCoord.row - 1;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oUpNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oLeftNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(kCoord)]);
							return true;
						}
					}
				}
			}
			
			if (bFoundDownNeighbor)
			{
				if (bFoundLeftNeighbor)
				{
					kCoord.col = oFillTestCoord.col - 1;
					kCoord.row = oFillTestCoord.row + 1;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oDownNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oLeftNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(kCoord)]);
							return true;
						}
					}
				}
			}
			
			if (bFoundUpNeighbor)
			{
				if (bFoundRightNeighbor)
				{
					kCoord.col = oFillTestCoord.col + 1;
					kCoord.row = oFillTestCoord.row - 1;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oUpNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oRightNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(kCoord)]);
							return true;
						}
					}
				}
			}
			
			if (bFoundDownNeighbor)
			{
				if (bFoundRightNeighbor)
				{
					kCoord.col = oFillTestCoord.col + 1;
					kCoord.row = oFillTestCoord.row + 1;
					if(pBoard.OnBoard(kCoord))
					{
						CSimpleSpot pSimpleSpot = pBoard.m_pSpots[pBoard.CalcIndex(kCoord)];
						if(FillTestSpotCanMatchType(pSimpleSpot, eMatchType))
						{
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oDownNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(oRightNeighbor)]);
							pEarlyOtherSpotList.Add(pBoard.m_pSpots[pBoard.CalcIndex(kCoord)]);
							return true;
						}
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// A real matching piece needs the same type, and a multimatching one always matches. A
		/// nonmatching piece or an empty spot falls back to the spot's potential fill mask.
		/// </summary>
		private bool FillTestSpotCanMatchType(CSimpleSpot pOther, PuzzlePiece.eMatchingPieceType eMatchType)
		{
			if (!pOther.m_bIsValid || pOther.m_bIsBlocked)
			{
				return false;
			}
			if (pOther.m_pp != null)
			{
				switch (pOther.m_eMatchingType)
				{
				case PuzzlePiece.eMatchingTypes.matching:
					return pOther.m_eMatchingPieceType == eMatchType;
				case PuzzlePiece.eMatchingTypes.multimatching:
					return true;
				}
			}
			if (pOther.CanPotentialFillMatchType(eMatchType))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the two cells' lines under the swap and again after undoing it, so the shared
		/// span lines end as they began.
		/// </summary>
		public bool CalcHasMatchesAfterSwap(CRPair cr, CRPair crTest, CSimpleBoard pBoard)
		{
			if(!CanSwap(cr, crTest, pBoard, true))
				return false;

			StartSwapTest(cr, crTest, pBoard);
			UpdateSpansForPieces(cr, crTest, pBoard, true);

			bool bHasMatches = CalcHasMatches(pBoard);

			EndSwapTest(pBoard);
			UpdateSpansForPieces(cr, crTest, pBoard, true);

			return bHasMatches;
		}

		/// <summary>
		/// With a simple board the check uses its spot flags, and allowing moving pieces selects
		/// the check that ignores motion. Without one it reads live board spots, and reads pieces
		/// through GetPiece, which applies any pending test swap or fill.
		/// </summary>
		private bool CanSwap(CRPair cr, CRPair crTest, CSimpleBoard pBoard = null, bool bAllowMovingPieces = false)
		{
			if(pBoard != null)
			{
				if(!pBoard.OnBoard(cr) || !pBoard.OnBoard(crTest))
					return false;

				int nIndex0 = pBoard.CalcIndex(cr);
				int nIndex1 = pBoard.CalcIndex(crTest);
				if(bAllowMovingPieces)
				{
					return pBoard.CanPiecesSwapWhenStopped(nIndex0, nIndex1);
				}
				else
				{
					return pBoard.CanPiecesSwap(nIndex0, nIndex1);
				}
			}
			else
			{
				BoardSpot bs = m_pPuzzle.GetBoardSpot(cr);
				BoardSpot bsTest = m_pPuzzle.GetBoardSpot(crTest);
				if(bs == null || bsTest == null)
					return false;

				if(!bs.moveable || !bsTest.moveable)
					return false;

				PuzzlePiece pp0 = GetPiece(cr, pBoard);
				PuzzlePiece pp1 = GetPiece(crTest, pBoard);
				return pp0 != null && pp1 != null;
			}
		}

		/// <summary>
		/// The order matters: apply the swap, rebuild the touched lines, read blocks, undo, then
		/// rebuild again. Blocks hold copies of their spans, so they survive the pool being reused
		/// by the next test. Returns null when no block forms.
		/// </summary>
		private CPotentialMatch BuildPotentialMatchForBoardSpotSwap(BoardSpot bs, CRPair.eRelatives eDir, CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			CRPair crFrom = bs.coordinates;
			CRPair crTo = bs.coordinates + CRPair.GetRelative(eDir);
			if(!CanSwap(crFrom, crTo, pBoard, bAllowMovingPieces))
			{
				return null;
			}
			StartSwapTest(crFrom, crTo, pBoard);
			UpdateSpansForPieces(crFrom, crTo, pBoard, bAllowMovingPieces);
			List<CMatchBlock> pMatchBlocks = new List<CMatchBlock>();
			CPotentialMatch pPotentialMatch = new CPotentialMatch(crFrom, crTo, pMatchBlocks);
			UpdateMatches(pMatchBlocks);
			EndSwapTest(pBoard);
			UpdateSpansForPieces(crFrom, crTo, pBoard, bAllowMovingPieces);

			if(pMatchBlocks == null || pMatchBlocks.Count <= 0)
				return null;

			return pPotentialMatch;
		}

		/// <summary>
		/// A swap between neighbours changes one row and two columns, or two rows and one column.
		/// Only those lines are rebuilt, so all other lines must already be current.
		/// </summary>
		private void UpdateSpansForPieces(CRPair cr, CRPair crTest, CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			CRPair crTopLeft = Puzzle.get.TopLeftVisibleCell;

			BuildSpansForRowOrColumn(pBoard, cr.row, crTopLeft, bAllowMovingPieces, SpanType.row);
			BuildSpansForRowOrColumn(pBoard, cr.col, crTopLeft, bAllowMovingPieces, SpanType.column);

			if(cr.row != crTest.row)
			{
				BuildSpansForRowOrColumn(pBoard, crTest.row, crTopLeft, bAllowMovingPieces, SpanType.row);
			}

			if(cr.col != crTest.col)
			{
				BuildSpansForRowOrColumn(pBoard, crTest.col, crTopLeft, bAllowMovingPieces, SpanType.column);
			}
		}

		private void UpdateSpansForPiece(CRPair cr, CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			CRPair crTopLeft = Puzzle.get.TopLeftVisibleCell;

			BuildSpansForRowOrColumn(pBoard, cr.row, crTopLeft, bAllowMovingPieces, SpanType.row);
			BuildSpansForRowOrColumn(pBoard, cr.col, crTopLeft, bAllowMovingPieces, SpanType.column);
		}

		public void UpdateSpans(CRPair cr, CSimpleBoard pBoard)
		{
			UpdateSpansForPiece(cr, pBoard, true);
		}

		/// <summary>
		/// Unlike the swap tests above, this rebuilds every span line through CalcMatches rather
		/// than only the lines the swap touches.
		/// </summary>
		public void BuildPotentialMatchBlocks(List<CMatchBlock> pMatchBlocks, CRPair cr, CRPair crTest, CSimpleBoard pBoard = null)
		{
			if(!CanSwap(cr, crTest, pBoard))
				return;

			StartSwapTest(cr, crTest, pBoard);
			CalcMatches(pMatchBlocks, pBoard);
			EndSwapTest(pBoard);
		}

		//------------------------
		// Fills
		//------------------------
		public void BuildFillMatches(List<CMatchBlock> pMatchBlocks, CRPair cr, PuzzlePiece pFillPiece, CSimpleBoard pBoard = null)
		{
			StartFillTest(cr, pFillPiece, pBoard);
			CalcMatches(pMatchBlocks, pBoard, true);
			EndFillTest(pBoard);
		}

		/// <summary>
		/// Rebuilds only the fill cell's row and column, so the other lines must already match the
		/// board.
		/// </summary>
		public void UpdateFillMatches(List<CMatchBlock> pMatchBlocks, CRPair cr, PuzzlePiece pFillPiece, CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			StartFillTest(cr, pFillPiece, pBoard);

			UpdateSpansForPiece(cr, pBoard, bAllowMovingPieces);
			UpdateMatches(pMatchBlocks);

			EndFillTest(pBoard);

			UpdateSpansForPiece(cr, pBoard, bAllowMovingPieces);
		}
		
		public void BuildPotentialFillMatches(List<CMatchBlock> pMatchBlocks, CRPair cr, PuzzlePiece pFillPiece, CSimpleBoard pBoard = null)
		{
			BuildFillMatchesIfOnBoard(pMatchBlocks, cr + CRPair.GetRelative(CRPair.eRelatives.bottom), pFillPiece, pBoard);
			BuildFillMatchesIfOnBoard(pMatchBlocks, cr + CRPair.GetRelative(CRPair.eRelatives.right), pFillPiece, pBoard);
			BuildFillMatchesIfOnBoard(pMatchBlocks, cr + CRPair.GetRelative(CRPair.eRelatives.left), pFillPiece, pBoard);
			BuildFillMatchesIfOnBoard(pMatchBlocks, cr + CRPair.GetRelative(CRPair.eRelatives.top), pFillPiece, pBoard);
		}

		private void BuildFillMatchesIfOnBoard(List<CMatchBlock> pMatchBlocks, CRPair cr, PuzzlePiece pFillPiece, CSimpleBoard pBoard)
		{
			if (pBoard == null || pBoard.OnBoard(cr))
			{
				BuildFillMatches(pMatchBlocks, cr, pFillPiece, pBoard);
			}
		}

		//------------------------
		// Match Blocks
		//------------------------
		public void CalcMatches(List<CMatchBlock> pMatchBlocks, CSimpleBoard pBoard = null, bool bAllowMovingPieces = false)
		{
			// Full rebuild: every line is encoded, then converted and filtered into pMatchBlocks,
			// which is cleared first.
			BuildSpans(pBoard, bAllowMovingPieces);
			UpdateMatches(pMatchBlocks);
		}

		public void BuildInitialBoard(CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			BuildSpans(pBoard, bAllowMovingPieces);
		}

		/// <summary>
		/// pMatchBlocks is cleared and refilled with blocks that claim no cell twice.
		/// </summary>
		public void UpdateMatches(List<CMatchBlock> pMatchBlocks)
		{
			BuildSpanLists();
			BuildMatchBlocks();
			FilterMatchBlocks(pMatchBlocks);
		}

		//------------------------
		// Special Analysis
		//------------------------
		public void CalcPotentialMerges(CSimpleBoard pBoard, List<CPotentialMatch> pPotentialMatches)
		{
			// Tries each visible cell against its lower and right neighbour; those neighbours are
			// bounded by the simple board's size.
			CRPair crTopLeft = Puzzle.get.TopLeftVisibleCell;
			int nStartRow = crTopLeft.row;
			int nEndRow = Mathf.Min(m_pPuzzle.rows, crTopLeft.row + Puzzle.VisibleRows);

			int nStartCol = crTopLeft.col;
			int nEndCol = Mathf.Min(m_pPuzzle.cols, crTopLeft.col + Puzzle.VisibleCols);

			for(int nRow=nStartRow; nRow<nEndRow; nRow++)
			{
				for(int nCol=nStartCol; nCol<nEndCol; nCol++)
				{
					if(nRow + 1 < pBoard.m_nNumRows)
					{
						CPotentialMatch pMatch = TryCreateMerge(pBoard, nCol, nRow, nCol, nRow + 1);
						if(pMatch != null)
						{
							pPotentialMatches.Add(pMatch);
						}
					}

					if(nCol + 1 < pBoard.m_nNumColumns)
					{
						CPotentialMatch pMatch = TryCreateMerge(pBoard, nCol, nRow, nCol + 1, nRow);
						if(pMatch != null)
						{
							pPotentialMatches.Add(pMatch);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each valid tap-to-activate spot in the visible window becomes an entry whose start and
		/// end are the same cell.
		/// </summary>
		public void CalcPotentialTaps(CSimpleBoard pBoard, List<CPotentialMatch> pPotentialMatches)
		{
			CRPair crTopLeft = Puzzle.get.TopLeftVisibleCell;
			int nStartRow = crTopLeft.row;
			int nEndRow = Mathf.Min(pBoard.m_nNumRows, crTopLeft.row + Puzzle.VisibleRows);

			int nStartCol = crTopLeft.col;
			int nEndCol = Mathf.Min(pBoard.m_nNumColumns, crTopLeft.col + Puzzle.VisibleCols);

			for(int nRow=nStartRow; nRow<nEndRow; nRow++)
			{
				for(int nCol=nStartCol; nCol<nEndCol; nCol++)
				{
					int nIndex = pBoard.CalcIndex(nCol, nRow);
					CSimpleSpot pSpot = pBoard.m_pSpots[nIndex];
					if(pSpot.m_bIsValid && pSpot.m_bIsTapToActivate)
					{
						CPotentialMatch pTapMatch = new CPotentialMatch(new CRPair(nCol, nRow), new CRPair(nCol, nRow), null);
						pTapMatch.m_bTap = true;
						pPotentialMatches.Add(pTapMatch);
					}
				}
			}
		}

		/// <summary>
		/// Checks swappability against the live board, then runs a full CalcMatches under the swap.
		/// </summary>
		public bool HasMove(CRPair oFrom, CRPair oTo, CSimpleBoard pBoard = null)
		{
			if(!CanSwap(oFrom, oTo))
				return false;

			StartSwapTest(oFrom, oTo, pBoard);
			List<CMatchBlock> pMatchBlocks = new List<CMatchBlock>();
			CalcMatches(pMatchBlocks, pBoard);
			EndSwapTest(pBoard);
			return pMatchBlocks.Count > 0;
		}

		private CPotentialMatch TryCreateMerge(CSimpleBoard pBoard, int nColStart, int nRowStart, int nColEnd, int nRowEnd)
		{
			int nIndex0 = pBoard.CalcIndex(nColStart, nRowStart);
			int nIndex1 = pBoard.CalcIndex(nColEnd, nRowEnd);

			if(pBoard.CanPiecesMerge(nIndex0, nIndex1))
			{
				CPotentialMatch pPotentialMatch = new CPotentialMatch(new CRPair(nColStart, nRowStart), new CRPair(nColEnd, nRowEnd), null);
				pPotentialMatch.m_bMerge = true;
				return pPotentialMatch;
			}

			return null;
		}

		//------------------------
		// Match Block API
		//------------------------
		public class CSpan
		{
			/// <summary>
			/// Pool index assigned by GetNewSpan; copies keep the ID of the span they were made
			/// from.
			/// </summary>
			public int m_nID;

			public CRPair m_oStart;
			public CRPair m_oEnd;
			/// <summary>
			/// Number of cells from m_oStart to m_oEnd inclusive.
			/// </summary>
			public int m_nLength;

			/// <summary>
			/// Set by CreateMatchBlock; a span shared by several candidate blocks keeps the type of
			/// the last block built from it.
			/// </summary>
			public EMatchType m_eMatchType;
			public PuzzlePiece.eMatchingPieceType m_ePieceType;

			public CSpan()
			{
				m_eMatchType = EMatchType.None;
			}

			/// <summary>
			/// Copies every field; a null source leaves the new span with default field values.
			/// </summary>
			public CSpan(CSpan pFrom)
			{
				if(pFrom != null)
				{
					m_nID = pFrom.m_nID;
					m_oStart = pFrom.m_oStart;
					m_oEnd = pFrom.m_oEnd;
					m_nLength = pFrom.m_nLength;
					m_eMatchType = pFrom.m_eMatchType;
					m_ePieceType = pFrom.m_ePieceType;
				}
			}

			/// <summary>
			/// A single-cell span takes the vertical branch and contains only its own cell.
			/// </summary>
			public bool Contains(CRPair oCoord)
			{
				if(m_oStart.col == m_oEnd.col)
				{
					//vertical span
					return (oCoord.col == m_oStart.col && oCoord.row >= m_oStart.row && oCoord.row <= m_oEnd.row);
				}
				else if(m_oStart.row == m_oEnd.row)
				{
					//horizontal span
					return (oCoord.row == m_oStart.row && oCoord.col >= m_oStart.col && oCoord.col <= m_oEnd.col);
				}
				return false;
			}
		};

		/// <summary>
		/// A shaped match built from one or more spans of one piece type; the spans may overlap at
		/// a shared cell.
		/// </summary>
		public class CMatchBlock
		{
			public EMatchType m_eMatchType;
			public PuzzlePiece.eMatchingPieceType m_ePieceType;
			public List<CSpan> m_pSpanList;
			public int m_nCount;

			/// <summary>
			/// Blocks are created only through CreateMatchBlock.
			/// </summary>
			private CMatchBlock(int nSpanCapacity)
			{
				m_pSpanList = new List<CSpan>(nSpanCapacity);
			}

			/// <summary>
			/// Stores a copy of the span marked with the block's type, so the block does not change
			/// when the pooled span is reused. m_nCount adds full span lengths: a T made of two
			/// 3-long spans gives 6 for its 5 cells.
			/// </summary>
			public void AddSpan(CSpan pFromSpan)
			{
				if(pFromSpan == null)
					return;

				CSpan pTempSpanCopy = new CSpan(pFromSpan);
				pTempSpanCopy.m_eMatchType = m_eMatchType;
				m_pSpanList.Add(pTempSpanCopy);

				m_nCount += pFromSpan.m_nLength;
			}

			/// <summary>
			/// Distinct board spots; a cell shared by two spans appears once.
			/// </summary>
			public HashSet<BoardSpot> ToHashSet(Puzzle puzzle)
			{
				HashSet<BoardSpot> result = new HashSet<BoardSpot>();
				foreach(CSpan span in m_pSpanList)
				{
					AddBoardSpotsFromSpan(puzzle, result, span);
				}
				return result;
			}

			/// <summary>
			/// Keeps duplicates, so a cell shared by two spans appears twice.
			/// </summary>
			public List<BoardSpot> ToList(Puzzle puzzle)
			{
				List<BoardSpot> result = new List<BoardSpot>();
				foreach(CSpan span in m_pSpanList)
				{
					AddBoardSpotsFromSpan(puzzle, result, span);
				}
				return result;
			}

			/// <summary>
			/// The block's piece type comes from the first span, and each source span is also
			/// stamped with matchType. Returns null when no spans are given.
			/// </summary>
			public static CMatchBlock CreateMatchBlock(EMatchType matchType, params CSpan[] spans)
			{
				if(spans.Length > 0)
				{
					CMatchBlock pMatchBlock = new CMatchBlock(spans.Length);
					pMatchBlock.m_eMatchType = matchType;
					pMatchBlock.m_ePieceType = spans[0].m_ePieceType;

					for(int i=0; i<spans.Length; i++)
					{
						pMatchBlock.AddSpan(spans[i]);
						spans[i].m_eMatchType = matchType;
					}

					return pMatchBlock;
				}

				return null;
			}
		};

		/// <summary>
		/// Walks the span's rectangle, which is one row or one column wide.
		/// </summary>
		public static void AddBoardSpotsFromSpan(Puzzle puzzle, List<BoardSpot> pSpots, CSpan pSpan)
		{
			if(pSpan == null)
				return;

			CRPair cr;
			for(cr.row = pSpan.m_oStart.row; cr.row <= pSpan.m_oEnd.row; cr.row++)
			{
				for(cr.col = pSpan.m_oStart.col; cr.col <= pSpan.m_oEnd.col; cr.col++)
				{
					BoardSpot bs = puzzle.GetBoardSpot(cr);
					pSpots.Add(bs);
				}
			}
		}

		public static void AddBoardSpotsFromSpan(Puzzle puzzle, HashSet<BoardSpot> pSpots, CSpan pSpan)
		{
			if(pSpan == null)
				return;
		
			CRPair cr;
			for(cr.row = pSpan.m_oStart.row; cr.row <= pSpan.m_oEnd.row; cr.row++)
			{
				for(cr.col = pSpan.m_oStart.col; cr.col <= pSpan.m_oEnd.col; cr.col++)
				{
					BoardSpot bs = puzzle.GetBoardSpot(cr);
					pSpots.Add(bs);
				}
			}
		}

		//-----------------------
		// Spans
		//-----------------------
		private class CExtraSpanInfo
		{
			/// <summary>
			/// Cell counts per span, used by CalcRandomCoordFromBlock.
			/// </summary>
			public int m_nWidth;
			public int m_nHeight;
			public int m_nTotalCount;
		};

		private class SpanLine
		{
			/// <summary>
			/// Triples of start, end and piece type stored as signed bytes, so positions above 127
			/// cannot be stored. Clear writes only the terminator in slot 0.
			/// </summary>
			public sbyte[] m_spans = new sbyte[MAX_SPANS_PER_LINE];
			public void Clear()
			{
				m_spans[0] = -1;
			}
		};

		/// <summary>
		/// Hands out pool spans in order. BuildSpanLists resets the index, so spans from an earlier
		/// build are overwritten by the next one.
		/// </summary>
		private CSpan GetNewSpan()
		{
			CSpan pSpan = m_pSpanPool[m_nCurrSpanPoolIndex];
			pSpan.m_nID = m_nCurrSpanPoolIndex;
			m_nCurrSpanPoolIndex++;
			return pSpan;
		}

		private bool IsPieceMatching(PuzzlePiece pp1, PuzzlePiece pp2)
		{
			// The bool tests reject a missing piece before the piece itself is asked.
			return pp1 && pp2 && pp1.IsMatching(pp2, false, false);
		}

		private enum SpanType
		{
			row,
			column
		}

		/// <summary>
		/// Records the swap for GetPiece and, when a simple board is given, swaps its spots as
		/// well.
		/// </summary>
		private void StartSwapTest(CRPair crSwapFrom, CRPair crSwapTo, CSimpleBoard pBoard = null)
		{
			if(pBoard != null)
			{
				pBoard.StartSwapTest(crSwapFrom, crSwapTo);
			}

			m_crSwapFrom = crSwapFrom;
			m_crSwapTo = crSwapTo;
			m_bSwapTest = true;
		}

		private void EndSwapTest(CSimpleBoard pBoard = null)
		{
			if(pBoard != null)
			{
				pBoard.EndSwapTest();
			}

			m_bSwapTest = false;
		}

		private void StartFillTest(CRPair crFill, PuzzlePiece ppTest, CSimpleBoard pBoard = null)
		{
			if(pBoard != null)
			{
				pBoard.StartFillTest(crFill, ppTest);
			}

			m_crFillSpot = crFill;
			m_ppFillTest = ppTest;
			m_bFillTest = true;
		}

		private void EndFillTest(CSimpleBoard pBoard = null)
		{
			if(pBoard != null)
			{
				pBoard.EndFillTest();
			}

			m_bFillTest = false;
		}

		/// <summary>
		/// With a simple board the spot already holds any test swap or fill. Otherwise a pending
		/// swap redirects the coordinate first, the fill spot is then compared with the redirected
		/// coordinate, and only then is the live puzzle read.
		/// </summary>
		private PuzzlePiece GetPiece(CRPair oLoc, CSimpleBoard pBoard = null)
		{
			if(pBoard != null)
			{
				int nIndex = oLoc.row * pBoard.m_nNumColumns + oLoc.col;
				CSimpleSpot pSpot = pBoard.m_pSpots[nIndex];
				return pSpot.m_pp;
			}

			if(m_bSwapTest)
			{
				if (oLoc == m_crSwapFrom)
				{
					oLoc = m_crSwapTo;
				}
				else if (oLoc == m_crSwapTo)
				{
					oLoc = m_crSwapFrom;
				}
			}
			if (m_bFillTest)
			{
				if(oLoc == m_crFillSpot)
				{
					return m_ppFillTest;
				}
			}

			return m_pPuzzle.GetPieceFast(oLoc);
		}

		/// <summary>
		/// Encodes every row and column; each line applies its own visibility limits.
		/// </summary>
		private void BuildSpans(CSimpleBoard pBoard, bool bAllowMovingPieces)
		{
			CRPair crTopLeft = Puzzle.get.TopLeftVisibleCell;
			for(int r=0; r<m_pPuzzle.rows; r++)
			{
				BuildSpansForRowOrColumn(pBoard, r, crTopLeft, bAllowMovingPieces, SpanType.row);
			}
			for(int c=0; c<m_pPuzzle.cols; c++)
			{
				BuildSpansForRowOrColumn(pBoard, c, crTopLeft, bAllowMovingPieces, SpanType.column);
			}
		}

		/// <summary>
		/// Turns the encoded lines in the visible window into pooled CSpan objects. Horizontal
		/// spans come out ordered by row then column, vertical ones by column then row, and
		/// BuildTMatchesFromSpans relies on that vertical order when it searches neighbouring
		/// columns.
		/// </summary>
		private void BuildSpanLists()
		{
			m_nCurrSpanPoolIndex = 0;

			m_pHorzSpans.Clear();
			m_pVertSpans.Clear();

			CRPair crTopLeft = Puzzle.get.TopLeftVisibleCell;
			int nStartRow = crTopLeft.row;
			int nEndRow = Mathf.Min(m_pPuzzle.rows, crTopLeft.row + Puzzle.VisibleRows);

			int nStartCol = crTopLeft.col;
			int nEndCol = Mathf.Min(m_pPuzzle.cols, crTopLeft.col + Puzzle.VisibleCols);

			for(int nRow=nStartRow; nRow<nEndRow; nRow++)
			{
				int nSpanIndex = 0;
				sbyte nSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex];
				while(nSpan >= 0)
				{
					sbyte nEndSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex+1];
					PuzzlePiece.eMatchingPieceType eSpanType = (PuzzlePiece.eMatchingPieceType) m_pRowSpanLines[nRow].m_spans[nSpanIndex+2];

					CSpan pSpan = GetNewSpan();
					pSpan.m_oStart.row = nRow;
					pSpan.m_oStart.col = nSpan;
					pSpan.m_oEnd.row = nRow;
					pSpan.m_oEnd.col = nEndSpan;
					pSpan.m_nLength = nEndSpan - nSpan + 1;
					pSpan.m_ePieceType = eSpanType;
					m_pHorzSpans.Add(pSpan);

					nSpanIndex += SPAN_LINE_STRIDE;
					nSpan = m_pRowSpanLines[nRow].m_spans[nSpanIndex];
				}
			}

			for(int nCol=nStartCol; nCol<nEndCol; nCol++)
			{
				int nSpanIndex = 0;
				sbyte nSpan = m_pColSpanLines[nCol].m_spans[nSpanIndex];
				while(nSpan >= 0)
				{
					sbyte nEndSpan = m_pColSpanLines[nCol].m_spans[nSpanIndex+1];
					PuzzlePiece.eMatchingPieceType eSpanType = (PuzzlePiece.eMatchingPieceType) m_pColSpanLines[nCol].m_spans[nSpanIndex+2];

					CSpan pSpan = GetNewSpan();
					pSpan.m_oStart.row = nSpan;
					pSpan.m_oStart.col = nCol;
					pSpan.m_oEnd.row = nEndSpan;
					pSpan.m_oEnd.col = nCol;
					pSpan.m_nLength = nEndSpan - nSpan + 1;
					pSpan.m_ePieceType = eSpanType;
					m_pVertSpans.Add(pSpan);

					nSpanIndex += SPAN_LINE_STRIDE;
					nSpan = m_pColSpanLines[nCol].m_spans[nSpanIndex];
				}
			}
		}

		/// <summary>
		/// Encodes one row or column as runs of matching pieces. Each cell is compared with the
		/// first piece of the current run, not with the cell before it, and only runs of two or
		/// more are written. Example: types A A B B B give the triples 0,1,A and 2,4,B, followed by
		/// -1.
		/// </summary>
		private void BuildSpansForRowOrColumn(CSimpleBoard pBoard, int nRowColumn, CRPair topLeft, bool bAllowMovingPieces, SpanType spanType)
		{
			if(spanType == SpanType.row && nRowColumn >= m_nRows)
				return;
			if(spanType == SpanType.column && nRowColumn >= m_nColumns)
				return;
			if(spanType == SpanType.row)
			{
				// Rows outside the visible window are left empty, except the one row just below
				// it, which is still encoded.
				if(nRowColumn < topLeft.row || nRowColumn > topLeft.row + Puzzle.VisibleRows)
				{
					m_pRowSpanLines[nRowColumn].Clear();
					return;
				}
			}	

			SpanLine[] spanLines;
			CRPair crLine;
			int nCrossStart = 0;
			int nCrossEnd = 0;

			crLine = new CRPair(0, 0);
			if(spanType == SpanType.row)
			{
				spanLines = m_pRowSpanLines;
				crLine.row = nRowColumn;
				nCrossEnd = m_pPuzzle.cols;
				nCrossStart = 0;
			}
			else
			{
				spanLines = m_pColSpanLines;
				crLine.col = nRowColumn;
				// Columns scan only the rows from the window's top through one row below it, while
				// rows scan every column.
				nCrossEnd = Mathf.Min(m_pPuzzle.rows, topLeft.row + Puzzle.VisibleRows + 1);
				nCrossStart = topLeft.row;
			}

			spanLines[nRowColumn].Clear();
			int nCurrentSpanLineIndex = 0;
			
			int nSpanStart = -1;
			int nSpanEnd = -1;
			PuzzlePiece.eMatchingPieceType eSpanPieceType = PuzzlePiece.eMatchingPieceType.none;
			PuzzlePiece ppPrevPiece = null;
			// The first comparison happens with no open run, so its result is ignored.
			CRPair crPrevPiecePosition = crLine;
			for(int nCross = nCrossStart; nCross<nCrossEnd; nCross++)
			{
				if(spanType == SpanType.row)
				{
					crLine.col = nCross;
				}
				else
				{
					crLine.row = nCross;
				}

				PuzzlePiece pp = GetPiece(crLine, pBoard);

				bool bMatching = false;

				if(pBoard != null)
				{
					int nIndex0 = pBoard.CalcIndex(crPrevPiecePosition);
					int nIndex1 = pBoard.CalcIndex(crLine);

					bMatching = pBoard.DoPiecesMatch(nIndex0, nIndex1, bAllowMovingPieces);
				}
				else
				{
					bMatching = IsPieceMatching(pp, ppPrevPiece);
				}

				// continueSpan extends an open run; tryStartSpan closes it on a mismatch or at the
				// last cell; startSpan opens a new run at any piece when none is open or one was
				// just closed.
				bool continueSpan = (nSpanStart >= 0) ? bMatching : false;
				bool tryStartSpan = (nSpanStart >= 0 && (!bMatching || (nCross == nCrossEnd - 1)));
				bool startSpan = pp && (nSpanStart < 0 || tryStartSpan);

				if(continueSpan)
				{
					nSpanEnd = nCross;
				}

				if(tryStartSpan)
				{
					int nLength = nSpanEnd - nSpanStart + 1;
					// Runs of a single cell are dropped.
					if(nLength > 1)
					{
						spanLines[nRowColumn].m_spans[nCurrentSpanLineIndex] = (sbyte)nSpanStart;
						spanLines[nRowColumn].m_spans[nCurrentSpanLineIndex + 1] = (sbyte)nSpanEnd;
						spanLines[nRowColumn].m_spans[nCurrentSpanLineIndex + 2] = (sbyte)eSpanPieceType;
						nCurrentSpanLineIndex += SPAN_LINE_STRIDE;
						// Writes the terminator after every stored triple.
						spanLines[nRowColumn].m_spans[nCurrentSpanLineIndex] = -1;
					}
					nSpanStart = -1;
					nSpanEnd = -1;
				}
				if(startSpan)
				{
					nSpanStart = nCross;
					nSpanEnd = nCross;
					// Later cells in this run are matched against this piece and position.
					eSpanPieceType = pp.m_MatchingPieceType;
					ppPrevPiece = pp;
					crPrevPiecePosition = crLine;
				}
			}
		}

		//-------------------------
		// Match Blocks
		//-------------------------
		private void BuildMatchBlocks()
		{
			// Candidates overlap freely here; FilterMatchBlocks chooses among them.
			m_pMatchBlocks.Clear();

			BuildTMatchesFromSpans(m_pMatchBlocks, m_pHorzSpans, m_pVertSpans);
			BuildStraightMatchesFromSpans(m_pMatchBlocks, m_pHorzSpans, EMatchType.Match_4_Row);
			BuildStraightMatchesFromSpans(m_pMatchBlocks, m_pVertSpans, EMatchType.Match_4_Col);
			BuildSquareMatchesFromSpans(m_pMatchBlocks, m_pHorzSpans, m_pVertSpans);
		}

		/// <summary>
		/// Pairs each horizontal run of two or more with each same-type vertical run of two or more
		/// that crosses it. A run of five or more crossed at its middle cell makes Match_5_Plus.
		/// Otherwise two runs of three or more make a wedge when a third same-type column run
		/// beside the crossing touches its row, and a T when none does.
		/// </summary>
		private void BuildTMatchesFromSpans(List<CMatchBlock> pMatchBlocks, List<CSpan> pHorzSpans, List<CSpan> pVertSpans)
		{
			for(int i=0; i<pHorzSpans.Count; i++)
			{
				CSpan pHorzSpan = pHorzSpans[i];
				if(pHorzSpan.m_nLength < 2) // horizontal span of 2 is needed for a 3 across with a vertical span of 2
					continue;
				int nHorzRow = pHorzSpan.m_oStart.row;

				for(int j=0; j<pVertSpans.Count; j++)
				{
					CSpan pVertSpan = pVertSpans[j];

					if(pVertSpan.m_ePieceType != pHorzSpan.m_ePieceType || pVertSpan.m_nLength < 2)
						continue;
					int nVertCol = pVertSpan.m_oStart.col;

					//is there overlap
					bool bIntersection = false;
					CRPair crIntersection = new CRPair(0, 0);
					if(pHorzSpan.m_oStart.col <= nVertCol && pHorzSpan.m_oEnd.col >= nVertCol &&
						pVertSpan.m_oStart.row <= nHorzRow && pVertSpan.m_oEnd.row >= nHorzRow)
					{
						bIntersection = true;
						crIntersection.col = nVertCol;
						crIntersection.row = nHorzRow;
					}

					// The middle cell is start + length / 2. Example: a row run over columns 2..6
					// has length 5 and middle 4, so a column run through column 4 gives
					// Match_5_Plus.
					if(bIntersection)
					{
						//identify T
						if((pHorzSpan.m_nLength >= 5 && pVertSpan.m_nLength >= 2 && crIntersection.col == pHorzSpan.m_oStart.col + pHorzSpan.m_nLength / 2) ||
							(pVertSpan.m_nLength >= 5 && pHorzSpan.m_nLength >= 2 && crIntersection.row == pVertSpan.m_oStart.row + pVertSpan.m_nLength / 2))
						{
							// Check special 5+
							pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_5_Plus, new CSpan[] { pHorzSpan, pVertSpan }));
						}
						else if(pHorzSpan.m_nLength >= 3 && pVertSpan.m_nLength >= 3)
						{
							CSpan pMatchingSpan = null;

							// A neighbour on the left is searched only when the row run reaches at
							// least two columns left of the crossing. Vertical spans sit in column
							// order, so earlier indices hold columns further left.
							if(pHorzSpan.m_oStart.col <= crIntersection.col - 2)
							{
								//look before
								for(int k=j-1; k>=0; k--)
								{
									CSpan pBeforeSpan = pVertSpans[k];
									if(pBeforeSpan != null && 
										pBeforeSpan.m_ePieceType == pVertSpan.m_ePieceType && 
										pBeforeSpan.m_oStart.col == crIntersection.col - 1)
									{
										// A neighbour that starts at the crossing row needs the
										// main column run to reach a higher row too; one that ends
										// there needs the main run to reach a lower row, so both
										// columns extend the same way from the crossing.
										if(pBeforeSpan.m_oStart.row == crIntersection.row)
										{
											if(pVertSpan.m_oStart.row <= crIntersection.row && pVertSpan.m_oEnd.row > crIntersection.row)
											{
												pMatchingSpan = pBeforeSpan;
											}
										}
										else if(pBeforeSpan.m_oEnd.row == crIntersection.row &&
											pVertSpan.m_oStart.row < crIntersection.row && pVertSpan.m_oEnd.row >= crIntersection.row)
										{
											pMatchingSpan = pBeforeSpan;
										}
									}

									if(pMatchingSpan != null)
										break;
								}
							}
							if(pMatchingSpan == null && pHorzSpan.m_oEnd.col >= crIntersection.col + 2)
							{
								//look after
								for(int k=j+1; k<pVertSpans.Count; k++)
								{
									CSpan pAfterSpan = pVertSpans[k];
									if(pAfterSpan != null && 
										pAfterSpan.m_ePieceType == pVertSpan.m_ePieceType && 
										pAfterSpan.m_oStart.col == crIntersection.col + 1)
									{
										if(pAfterSpan.m_oStart.row == crIntersection.row)
										{
											if(pVertSpan.m_oStart.row <= crIntersection.row && pVertSpan.m_oEnd.row > crIntersection.row)
											{
												pMatchingSpan = pAfterSpan;
											}
										}
										else if(pAfterSpan.m_oEnd.row == crIntersection.row &&
											pVertSpan.m_oStart.row < crIntersection.row && pVertSpan.m_oEnd.row >= crIntersection.row)
										{
											pMatchingSpan = pAfterSpan;
										}
									}

									if(pMatchingSpan != null)
										break;
								}
							}
							if(pMatchingSpan != null)
							{
								//found a wedge (horizontal and vertical spans overlapping to form wedge)
								pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_Wedge, new CSpan[] { pVertSpan, pHorzSpan, pMatchingSpan }));
							}
							else
							{
								pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_T, new CSpan[] { pVertSpan, pHorzSpan }));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For each run of three or more, collects crossing same-type runs on the other axis that
		/// are at least two lines apart from the last one taken. The second such run completes a
		/// Match_U made of the long run plus both crossing runs, and at most one U is built per
		/// long run.
		/// </summary>
		private void BuildUMatchesFromSpans(List<CMatchBlock> pMatchBlocks, List<CSpan> pHorzSpans, List<CSpan> pVertSpans)
		{
			List<CSpan> pEnclosedSpans = new List<CSpan>(4);

			//find horizontal u's
			foreach(CSpan pHorzSpan in pHorzSpans)
			{
				if(pHorzSpan.m_nLength < 3) // horizontal span of 3 needed for a u
					continue;

				int nLastCol = -1;
				pEnclosedSpans.Clear();
				foreach(CSpan pVertSpan in pVertSpans)
				{
					if(pVertSpan.m_ePieceType != pHorzSpan.m_ePieceType)
						continue;

					if(!DoSpansIntersect(pHorzSpan, pVertSpan))
						continue;

					if(nLastCol >= 0 && (pVertSpan.m_oStart.col - nLastCol) < 2)
						continue;

					pEnclosedSpans.Add(pVertSpan);
					nLastCol = pVertSpan.m_oStart.col;
					if(pEnclosedSpans.Count > 1)
					{
						CMatchBlock pMatchBlock = CMatchBlock.CreateMatchBlock(EMatchType.Match_U, new CSpan[] { pHorzSpan });
						foreach(CSpan pEnclosedSpan in pEnclosedSpans)
						{
							pMatchBlock.AddSpan(pEnclosedSpan);
						}
						pMatchBlocks.Add(pMatchBlock);
						break;
					}
				}
			}

			//find vertical u's
			foreach(CSpan pVertSpan in pVertSpans)
			{
				if(pVertSpan.m_nLength < 3) // vertical span of 3 needed for a u
					continue;

				int nLastRow = -1;
				pEnclosedSpans.Clear();
				foreach(CSpan pHorzSpan in pHorzSpans)
				{
					if(pHorzSpan.m_ePieceType != pVertSpan.m_ePieceType)
						continue;

					if(!DoSpansIntersect(pVertSpan, pHorzSpan))
						continue;

					if(nLastRow >= 0 && (pHorzSpan.m_oStart.row - nLastRow) < 2)
						continue;

					pEnclosedSpans.Add(pHorzSpan);
					nLastRow = pHorzSpan.m_oStart.row;
					if(pEnclosedSpans.Count > 1)
					{
						CMatchBlock pMatchBlock = CMatchBlock.CreateMatchBlock(EMatchType.Match_U, new CSpan[] { pVertSpan });
						foreach(CSpan pEnclosedSpan in pEnclosedSpans)
						{
							pMatchBlock.AddSpan(pEnclosedSpan);
						}
						pMatchBlocks.Add(pMatchBlock);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Lengths of 5 or more give Match_5, 4 gives the line's own four type, and 3 gives
		/// Match_3; runs of two make no straight block.
		/// </summary>
		private void BuildStraightMatchesFromSpans(List<CMatchBlock> pMatchBlocks, List<CSpan> pSpans, EMatchType eMatch4Type)
		{
			for(int i=0; i<pSpans.Count; i++)
			{
				CSpan pSpan = pSpans[i];
				EMatchType eMatchType = EMatchType.None;
				if(pSpan.m_nLength >= 5)
				{
					eMatchType = EMatchType.Match_5;
				}
				else if(pSpan.m_nLength >= 4)
				{
					eMatchType = eMatch4Type;
				}
				else if(pSpan.m_nLength >= 3)
				{
					eMatchType = EMatchType.Match_3;
				}

				if(eMatchType != EMatchType.None)
				{
					pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(eMatchType, new CSpan[] { pSpan }));
				}
			}
		}

		/// <summary>
		/// Pairs same-type runs on adjacent lines that share at least two cells across. Either run
		/// longer than three gives the long Q type, longer than two gives Match_Q, and two runs of
		/// two give Match_Square. Example: columns 2..4 above columns 3..4 share two columns, and
		/// the run of three makes Match_Q.
		/// </summary>
		private void BuildSquareMatchesFromSpans(List<CMatchBlock> pMatchBlocks, List<CSpan> pHorzSpans, List<CSpan> pVertSpans)
		{
			//horizontals
			for(int i=0; i<pHorzSpans.Count; i++)
			{
				for(int j=i+1; j<pHorzSpans.Count; j++)
				{
					CSpan pHorzSpan0 = pHorzSpans[i];
					CSpan pHorzSpan1 = pHorzSpans[j];
					int nRow0 = pHorzSpan0.m_oStart.row;
					int nRow1 = pHorzSpan1.m_oStart.row;

					if(Mathf.Abs(nRow0 - nRow1) != 1)
						continue;

					if(pHorzSpan0.m_ePieceType != pHorzSpan1.m_ePieceType)
						continue;

					if(pHorzSpan0.m_oEnd.col - pHorzSpan1.m_oStart.col < 1)
						continue;

					if(pHorzSpan1.m_oEnd.col - pHorzSpan0.m_oStart.col < 1)
						continue;

					//two horizonal spans that intersect by atleast one column and are aligned on adjacent rows
					if(pHorzSpan0.m_nLength > 3 || pHorzSpan1.m_nLength > 3)
					{
						pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_Q_Long_H, new CSpan[] { pHorzSpan0, pHorzSpan1 }));
					}
					else if(pHorzSpan0.m_nLength > 2 || pHorzSpan1.m_nLength > 2)
					{
						pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_Q, new CSpan[] { pHorzSpan0, pHorzSpan1 }));
					}
					else
					{
						pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_Square, new CSpan[] { pHorzSpan0, pHorzSpan1 }));
					}
				}
			}
			//verticals
			for(int i=0; i<pVertSpans.Count; i++)
			{
				for(int j=i+1; j<pVertSpans.Count; j++)
				{
					CSpan pVertSpan0 = pVertSpans[i];
					CSpan pVertSpan1 = pVertSpans[j];
					int nCol0 = pVertSpan0.m_oStart.col;
					int nCol1 = pVertSpan1.m_oStart.col;

					if(Mathf.Abs(nCol0 - nCol1) != 1)
						continue;

					if(pVertSpan0.m_ePieceType != pVertSpan1.m_ePieceType)
						continue;

					if(pVertSpan0.m_oEnd.row - pVertSpan1.m_oStart.row < 1)
						continue;

					if(pVertSpan1.m_oEnd.row - pVertSpan0.m_oStart.row < 1)
						continue;

					//two vertical spans that intersect by atleast one row and are aligned on adjacent columns
					if(pVertSpan0.m_nLength > 3 || pVertSpan1.m_nLength > 3)
					{
						pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_Q_Long_V, new CSpan[] { pVertSpan0, pVertSpan1 }));
					}
					else if(pVertSpan0.m_nLength > 2 || pVertSpan1.m_nLength > 2)
					{
						pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_Q, new CSpan[] { pVertSpan0, pVertSpan1 }));
					}
					else
					{
						pMatchBlocks.Add(CMatchBlock.CreateMatchBlock(EMatchType.Match_Square, new CSpan[] { pVertSpan0, pVertSpan1 }));
					}
				}
			}
		}

		/// <summary>
		/// Bounding-box test: the spans intersect when their column ranges and their row ranges
		/// both overlap.
		/// </summary>
		private bool DoSpansIntersect(CSpan pSpan0, CSpan pSpan1)
		{
			if(pSpan0 == null || pSpan1 == null)
				return false;

			bool bIntersection = false;

			bool pieceIn0ColRange = (pSpan0.m_oStart.col <= pSpan1.m_oStart.col && pSpan0.m_oEnd.col >= pSpan1.m_oStart.col);
			bool pieceIn0ColReverseRange = (pSpan1.m_oStart.col <= pSpan0.m_oStart.col && pSpan1.m_oEnd.col >= pSpan0.m_oStart.col);
		
			if (pieceIn0ColRange || pieceIn0ColReverseRange)
			{
				bool pieceIn0Range = (pSpan0.m_oStart.row <= pSpan1.m_oStart.row && pSpan0.m_oEnd.row >= pSpan1.m_oStart.row);
				bool pieceIn0ReverseRange = (pSpan1.m_oStart.row <= pSpan0.m_oStart.row && pSpan1.m_oEnd.row >= pSpan0.m_oStart.row);
			
				if (pieceIn0Range || pieceIn0ReverseRange)
				{
					bIntersection = true;
				}
			}

			return bIntersection;
		}

		/// <summary>
		/// Ranks candidates by match type, higher enum value first, then by larger m_nCount. It
		/// then accepts each block whose cells are all unclaimed and claims those cells, so a
		/// lower-ranked block that overlaps an accepted one is dropped.
		/// </summary>
		private void FilterMatchBlocks(List<CMatchBlock> pFilteredMatchBlocks)
		{
			ClearUsedSpots();
			pFilteredMatchBlocks.Clear();

			m_pMatchBlocks.Sort((CMatchBlock a, CMatchBlock b) =>
			{
				EMatchType matchTypeA = a.m_eMatchType;
				EMatchType matchTypeB = b.m_eMatchType;

				if (matchTypeA == matchTypeB)
				{
					int cA = a.m_nCount;
					int cB = b.m_nCount;
					
					return (cA == cB) ? 0 : (cA <= cB) ? 1 : -1;
				}
				
				return ((int)matchTypeA <= (int)matchTypeB) ? 1 : -1;
			});

			List<CMatchBlock> pResult = pFilteredMatchBlocks;
			for(int i=0; i<m_pMatchBlocks.Count; i++)
			{
				CMatchBlock pMatchBlock = m_pMatchBlocks[i];
				if(AreSpotsUsed(pMatchBlock))
					continue;

				UseSpots(pMatchBlock);
				pResult.Add(pMatchBlock);
			}
		}

		private void ClearUsedSpots()
		{
			for(int i=0; i<m_nNumSpots; i++)
			{
				m_spotUsed[i] = false;
			}
		}

		private bool AreSpotsUsed(CMatchBlock pBlock)
		{
			foreach(CSpan pSpan in pBlock.m_pSpanList)
			{
				if(AreSpotsUsed(pSpan))
					return true;
			}
			return false;
		}

		private void UseSpots(CMatchBlock pBlock)
		{
			foreach(CSpan pSpan in pBlock.m_pSpanList)
			{
				UseSpots(pSpan);
			}
		}

		/// <summary>
		/// Checks every cell of the span, using the analyzer's column count for the flag index.
		/// </summary>
		private bool AreSpotsUsed(CSpan pSpan)
		{
			if(pSpan == null)
				return false;

			bool bUsed = false;
			for(int r = pSpan.m_oStart.row; r <= pSpan.m_oEnd.row; r++)
			{
				for(int c = pSpan.m_oStart.col; c <= pSpan.m_oEnd.col; c++)
				{
					int nSpot = r * m_nColumns + c;
					bUsed |= m_spotUsed[nSpot];
				}
			}
			return bUsed;
		}

		private void UseSpots(CSpan pSpan)
		{
			if(pSpan == null)
				return;

			for(int r = pSpan.m_oStart.row; r <= pSpan.m_oEnd.row; r++)
			{
				for(int c = pSpan.m_oStart.col; c <= pSpan.m_oEnd.col; c++)
				{
					int nSpot = r * m_nColumns + c;
					m_spotUsed[nSpot] = true;
				}
			}
		}

		/// <summary>
		/// Prefers the swap destination, then the swap source, when either lies in the block;
		/// otherwise picks a random cell of the block.
		/// </summary>
		public CRPair ChooseMatchCenter(CSwapInfo pSwapInfo, CMatchBlock pMatchBlock)
		{
			if(pSwapInfo != null)
			{
				CRPair crSwapFrom = pSwapInfo.m_oSwapFrom;
				CRPair crSwapTo = pSwapInfo.m_oSwapTo;

				if(IsCoordInBlock(crSwapTo, pMatchBlock))
				{
					return crSwapTo;
				}

				if(IsCoordInBlock(crSwapFrom, pMatchBlock))
				{
					return crSwapFrom;
				}
			}

			return CalcRandomCoordFromBlock(pMatchBlock);
		}

		/// <summary>
		/// Averages the local positions of the block's distinct board spots; an empty block gives
		/// Vector3.zero.
		/// </summary>
		public Vector3 CalcMatchCenterPosition(CSwapInfo pSwapInfo, CMatchBlock pMatchBlock)
		{
			HashSet<BoardSpot> pBoardSpots = pMatchBlock.ToHashSet(m_pPuzzle);

			Vector3 oOut = Vector3.zero;
			float fCount = 0f;
			foreach(BoardSpot bs in pBoardSpots)
			{
				oOut += bs.localPosition;
				fCount += 1f;
			}

			if(fCount > 0f)
			{
				oOut /= fCount;
			}

			return oOut;
		}

		private bool IsCoordInBlock(CRPair pLoc, CMatchBlock pMatchBlock)
		{
			foreach(var pSpan in pMatchBlock.m_pSpanList)
			{
				if(IsCoordInSpan(pLoc, pSpan))
					return true;
			}
			return false;
		}

		private bool IsCoordInSpan(CRPair pLoc, CSpan pSpan)
		{
			if(pSpan == null)
				return false;

			return
				(pLoc.row >= pSpan.m_oStart.row &&
					pLoc.row <= pSpan.m_oEnd.row &&
					pLoc.col >= pSpan.m_oStart.col &&
					pLoc.col <= pSpan.m_oEnd.col);
		}

		/// <summary>
		/// Picks a cell weighted by span size, so a cell shared by two spans can be reached through
		/// either span. Example: a horizontal span of 3 and a vertical span of 2 give 5 slots; slot
		/// 4 passes the first span, leaving 1, and lands in the vertical span.
		/// </summary>
		private CRPair CalcRandomCoordFromBlock(CMatchBlock pMatchBlock)
		{
			//determine number of coords in block
			List<CExtraSpanInfo> pExtraSpanInfoList = new List<CExtraSpanInfo>(pMatchBlock.m_pSpanList.Count);

			int nTotalBlockCoordCount = 0;
			foreach(CSpan pSpan in pMatchBlock.m_pSpanList)
			{
				CExtraSpanInfo pExtraSpanInfo = new CExtraSpanInfo();
				pExtraSpanInfo.m_nWidth = 0;
				pExtraSpanInfo.m_nHeight = 0;
				if(pSpan != null)
				{
					pExtraSpanInfo.m_nWidth = pSpan.m_oEnd.col - pSpan.m_oStart.col + 1;
					pExtraSpanInfo.m_nHeight = pSpan.m_oEnd.row - pSpan.m_oStart.row + 1;
				}

				pExtraSpanInfo.m_nTotalCount = pExtraSpanInfo.m_nWidth * pExtraSpanInfo.m_nHeight;

				pExtraSpanInfoList.Add(pExtraSpanInfo);

				nTotalBlockCoordCount += pExtraSpanInfo.m_nTotalCount;
			}

			//find random index from this
			int nSelectedCoord = PuzzleRandomNumberSequence.Get().Range(0, nTotalBlockCoordCount);

			//walk to that coord in the block
			for(int i=0; i<pMatchBlock.m_pSpanList.Count; i++)
			{
				CSpan pSpan = pMatchBlock.m_pSpanList[i];
				CExtraSpanInfo pExtraSpanInfo = pExtraSpanInfoList[i];

				// Integer division gives 1 along the span's axis and 0 across it for spans longer
				// than one cell. Example: the vertical span above has width 1, height 2 and total
				// 2, so slot 1 gives column offset 1*(1/2)=0 and row offset 1*(2/2)=1.
				if(nSelectedCoord < pExtraSpanInfo.m_nTotalCount)
				{
					//randomly found a coord in this span
					int nInSpanColOffset = nSelectedCoord * (pExtraSpanInfo.m_nWidth / pExtraSpanInfo.m_nTotalCount);
					int nInSpanRowOffset = nSelectedCoord * (pExtraSpanInfo.m_nHeight / pExtraSpanInfo.m_nTotalCount);
					int nInSpanCoordCol = pSpan.m_oStart.col + nInSpanColOffset;
					int nInSpanCoordRow = pSpan.m_oStart.row + nInSpanRowOffset;

					return new CRPair(nInSpanCoordCol, nInSpanCoordRow);
				}

				nSelectedCoord -= pExtraSpanInfo.m_nTotalCount;
			}

			// Reached only when the selected slot lies beyond every span.
			return new CRPair(pMatchBlock.m_pSpanList[0].m_oStart);
		}
	}
}

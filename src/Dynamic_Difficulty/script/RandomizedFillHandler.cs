/*
 * Chooses which pieces fall into empty board spots so that the result follows a difficulty value.
 * BatchFill is a coroutine. It copies the live puzzle into a simple board and records, for each
 * fill trace, its piece set and the simple spot where it lands. It then runs a number of fill
 * tests, and each test draws a piece for every unclipped trace, writes it onto the simple board
 * and scores both the matches already formed and the matches one swap could make. The tests are
 * sorted by score, one near the point 1 − difficulty is picked and its pieces are created. Traces
 * still without a piece then get one straight from their piece set. The dictionaries, lists and
 * scorer are fields reused and cleared by every call.
 */
using System.Collections.Generic;
using leash.core.logging;

public class RandomizedFillHandler
{
	/// <summary>
	/// Read once at construction; it supplies the number of fill tests per batch.
	/// </summary>
	private DynamicDifficultyTuning.RandomizedFill m_pTuning = null;

	/// <summary>
	/// Rebuilt for each batch by SetupMatchFillMetaData. An entry is removed when the selected test
	/// creates its piece, so whatever is left is filled from the piece set at the end of BatchFill.
	/// </summary>
	private Dictionary< FillTrace, FillTraceMetaInfo > m_pRemainingFillTraceInfoDictionary = null;

	/// <summary>
	/// Candidates for the current batch, cleared at the start of each BatchFill and sorted by score
	/// before one is chosen.
	/// </summary>
	private List< FillTest > m_pFillTestList = null;

	/// <summary>
	/// Scores for matches already formed on the test board, by match type. A type with no entry
	/// adds nothing.
	/// </summary>
	private Dictionary< MatchThree.EMatchType, MatchScoreData > m_pMatchScoreDataDictionary = null;
	/// <summary>
	/// Scores for matches that one swap could make. These are added as flat values, without the
	/// objective-aware scorer.
	/// </summary>
	private Dictionary< MatchThree.EMatchType, MatchScoreData > m_pPotentialMatchScoreDataDictionary = null;

	/// <summary>
	/// Scratch list that every test reuses to receive the analyzer's matches.
	/// </summary>
	private List< MatchThree.CBoardAnalyzer.CMatchBlock > m_pTestMatchBlockList = null;
	/// <summary>
	/// Per-type match counts, filled only while m_bDebugLog is set and cleared between the
	/// immediate and potential passes.
	/// </summary>
	private Dictionary< MatchThree.EMatchType, int > m_pTestMatchBlockCountDictionary = null;

	/// <summary>
	/// For one test, the best potential block per swap-end cell, so a cell reached by several swaps
	/// is scored only once.
	/// </summary>
	private Dictionary< CRPair, MatchThree.CBoardAnalyzer.CMatchBlock > m_pTestPotentialSwapBestBlockDictionary = null;

	private bool m_bDebugLog = false;

	/// <summary>
	/// Replaced on every ApplyMatchScoreData call, based on the active objectives.
	/// </summary>
	private DynamicDifficultyScore m_DynamicDifficultyScore;

	/// <summary>
	/// Each score dictionary is filled exactly once here. PopulateMatchScoreDataDictionary uses
	/// Add, which would throw on a second pass over the same dictionary.
	/// </summary>
	public RandomizedFillHandler()
	{
		m_pTuning = DynamicDifficultyTuning.get.m_Puzzle.m_RandomizedFill;

		m_pRemainingFillTraceInfoDictionary = new Dictionary< FillTrace, FillTraceMetaInfo >();

		m_pFillTestList = new List< FillTest > ( 8 );

		m_pTestMatchBlockList = new List< MatchThree.CBoardAnalyzer.CMatchBlock > ( 32 );
		m_pTestMatchBlockCountDictionary = new Dictionary< MatchThree.EMatchType, int > ();

		m_pTestPotentialSwapBestBlockDictionary = new Dictionary< CRPair, MatchThree.CBoardAnalyzer.CMatchBlock > ();

		m_pMatchScoreDataDictionary = new Dictionary< MatchThree.EMatchType, MatchScoreData > ();
		PopulateMatchScoreDataDictionary ( m_pMatchScoreDataDictionary, DynamicDifficultyTuning.get.m_Puzzle.m_RandomizedFill.m_ScoreSetMatch, string.Empty );
		m_pPotentialMatchScoreDataDictionary = new Dictionary< MatchThree.EMatchType, MatchScoreData > ();
		// The "Pot " prefix keeps potential-match labels apart from immediate-match labels in the
		// debug log.
		PopulateMatchScoreDataDictionary ( m_pPotentialMatchScoreDataDictionary, DynamicDifficultyTuning.get.m_Puzzle.m_RandomizedFill.m_ScoreSetPotentialMatch, "Pot " );
	}

	private static LogEmitter s_LogEmitter = new LogEmitter(leash.core.logging.LogGroups.Game, "RandomizedFillHandler");
	
	private static LogEmitter Log
	{
		get
		{
			return s_LogEmitter;
		}
	}

	private void SetDynamicDifficultyScoreForObjective()
	{
		// The scorer choice is made again on each scoring pass. Tests run across frames, so a
		// change in objectives between tests is picked up.
		if ( ObjectiveManager.get.IsAnyActiveObjectiveMatchingPieceType )
		{
			m_DynamicDifficultyScore = new RecipeDynamicDifficultyScore();
		}
		else
		{
			m_DynamicDifficultyScore = new DynamicDifficultyScore();
		}
	}

	/// <summary>
	/// Ten match types get a value. L and T share the area clear value, and column and row fours
	/// share the line clear value, each with its own MatchScoreData instance.
	/// </summary>
	private void PopulateMatchScoreDataDictionary ( Dictionary< MatchThree.EMatchType, MatchScoreData > pDictionary, DynamicDifficultyTuning.RandomizedFillMatchScoreSet pScoreSet, string sDebugPrepend )
	{
		pDictionary.Add ( MatchThree.EMatchType.Match_5_Plus, new MatchScoreData ( pScoreSet.m_ColorChanger, sDebugPrepend + "Color Changer" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_5, new MatchScoreData ( pScoreSet.m_ColorBomb, sDebugPrepend + "Color Bomb" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_L, new MatchScoreData ( pScoreSet.m_AreaClear, sDebugPrepend + "Area Clear" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_T, new MatchScoreData ( pScoreSet.m_AreaClear, sDebugPrepend + "Area Clear" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_4_Col, new MatchScoreData ( pScoreSet.m_LineClear, sDebugPrepend + "Line Clear" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_4_Row, new MatchScoreData ( pScoreSet.m_LineClear, sDebugPrepend + "Line Clear" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_Square, new MatchScoreData ( pScoreSet.m_AITargeter1, sDebugPrepend + "AITargeter1" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_Q, new MatchScoreData ( pScoreSet.m_AITargeter2, sDebugPrepend + "AITargeter2" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_Wedge, new MatchScoreData ( pScoreSet.m_AITargeter3, sDebugPrepend + "AITargeter3" ) );
		pDictionary.Add ( MatchThree.EMatchType.Match_3, new MatchScoreData ( pScoreSet.m_NormalMatch, sDebugPrepend + "Normal Match" ) );
	}

	public void SetDebugOutput ( bool bLog )
	{
		m_bDebugLog = bLog;
	}

	/// <summary>
	/// Nothing is created until after the last fill test, so the caller has to run the coroutine to
	/// its end. A null or empty list ends it at once with no pieces made.
	/// </summary>
	public System.Collections.IEnumerator BatchFill ( List< FillTrace > pRemainingFillTraceList, float fDifficultyValue )
	{
		if ( pRemainingFillTraceList == null || pRemainingFillTraceList.Count <= 0 )
		{
			yield break;
		}

		// Unless the debug override is on, a puzzle that allows no cascades forces difficulty 1.
		// That gives a selection value of 0, which picks the lowest-scoring test.
		if ( DebugMenu.GetBool ( "Dynamic Difficulty/Puzzle/Cascade Unlimited", false ) == false && Puzzle.get.MatchThree_IsCascadeAllowed() == false )
		{
			fDifficultyValue = 1.0f;
		}

		MatchThree.CBoardAnalyzer pBoardAnalyzer = Puzzle.get.MatchThree_GetBoardAnalyzer();
		MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard = Puzzle.get.MatchThree_GetSimpleBoard();
		// The simple board is a copy of the live puzzle. Tests overwrite only the spots at the
		// traces' final positions.
		pSimpleBoard.Fill ( Puzzle.get );

		SetupMatchFillMetaData ( pRemainingFillTraceList, pSimpleBoard );

		int nNumTests = m_pTuning.m_NumTests;
		if ( DebugMenu.GetBool ( "Dynamic Difficulty/Puzzle/Override Fill Tests", false ) )
		{
			nNumTests = DebugMenu.GetInt ( "Dynamic Difficulty/Puzzle/Override Fill Test Value", nNumTests );
		}
		m_pFillTestList.Clear();
		for ( int ii = 0; ii < nNumTests; ++ii )
		{
			// Yields before each test, so N tests take N frames.
			yield return null;
			m_pFillTestList.Add ( PerformFillTest ( pBoardAnalyzer, pSimpleBoard ) );
		}

		// Skipped when the test count is zero, which leaves every trace to the fallback fill
		// below.
		if ( m_pFillTestList.Count > 0 )
		{
			//Fill in ascending order, based on the score
			float fScoreSelectionValue = 1.0f - fDifficultyValue;

			//Sort first
			m_pFillTestList.Sort ( delegate ( FillTest pData1, FillTest pData2 )
			{
				return pData1.m_fScore.CompareTo ( pData2.m_fScore );
			} );

			// Example: scores 10, 20 and 40 with difficulty 0.7 give a selection value of 0.3 and
			// a spread of 30, so the relative positions are 0, 0.33 and 1.
			float fFirstScore = m_pFillTestList[0].m_fScore;
			float fTotalSpread = m_pFillTestList[ m_pFillTestList.Count - 1 ].m_fScore - fFirstScore;

			//Find two bounds to pick from
			FillTest pBound1 = m_pFillTestList[0];
			FillTest pBound2 = m_pFillTestList[0];
			// Walks up until a test's relative position reaches the selection value, with pBound1
			// ending on the test just below it. In the example, 10 fails 0.3 and 20 passes, so the
			// bounds are 10 and 20. If all scores are equal the spread is 0 and every position is
			// NaN. No test then passes, and both bounds end on the last test.
			foreach ( FillTest pFillTest in m_pFillTestList )
			{
				pBound2 = pFillTest;
				float fPctSpread = ( pFillTest.m_fScore - fFirstScore ) / fTotalSpread;
				if ( fPctSpread >= fScoreSelectionValue )
				{
					break;
				}
				pBound1 = pBound2;
			}
			FillTest pSelectedFillTest = pBound2;

			//Determine how far within the bounds we are
			if ( pBound1 != pBound2 )
			{
				float fPctSpread1 = ( pBound1.m_fScore - fFirstScore ) / fTotalSpread;
				float fPctSpread2 = ( pBound2.m_fScore - fFirstScore ) / fTotalSpread;
				float fBoundPctDiff = fPctSpread2 - fPctSpread1;
				if ( fBoundPctDiff > 0.0f )
				{
					// Picks between the bounds by how close the selection value sits to each one.
					// In the example, (0.3 − 0) / 0.33 gives 0.9, so 20 is taken when the draw is
					// below 0.9 and 10 otherwise.
					float fPctWithinBounds = ( fScoreSelectionValue - fPctSpread1 ) / fBoundPctDiff;
					if ( PuzzleRandomNumberSequence.Get().Range ( 0.0f, 1.0f ) < fPctWithinBounds )
					{
						pSelectedFillTest = pBound2;
					}
					else
					{
						pSelectedFillTest = pBound1;
					}
				}
			}

			// Each chosen trace is removed from the remaining dictionary, so the fallback loop
			// makes no second piece for it.
			if ( pSelectedFillTest != null )
			{
				//Fill with the selected match score data
				foreach ( KeyValuePair< FillTrace, FillPieceInfo > pKVP in pSelectedFillTest.m_pAllFillDictionary )
				{
					m_pRemainingFillTraceInfoDictionary.Remove ( pKVP.Key );
					CreatePiece ( pKVP.Value.m_pPrefab, pKVP.Value.m_ePrefabType, pKVP.Key, pKVP.Value.m_pPSD );
				}
			}
		}

		//Fill in the rest with just icing pieces
		foreach ( KeyValuePair< FillTrace, FillTraceMetaInfo > pRemainingKVP in m_pRemainingFillTraceInfoDictionary )
		{
			// Covers traces the chosen test left out, meaning those with scroll-clipped final
			// spots, or all traces when no test ran. It reads next again and reuses no piece from
			// the tests.
			PieceSetData pPSD = pRemainingKVP.Value.m_pPSD;
			PiecePrefabInfo pPrefabInfo = pPSD.next;
			CreatePiece ( pPrefabInfo.m_pPuzzlePiece, pPrefabInfo.m_ePrefabType, pRemainingKVP.Value.m_pFillTrace, pPSD );
		}
	}

	/// <summary>
	/// Builds the prefab under the puzzle's transform at (0, 0, 100), sets it up from the prefab,
	/// its type and its piece set, gives it to the fill trace, and only then starts its fill.
	/// </summary>
	private void CreatePiece ( PuzzlePiece pPrefab, CommonLevelSetRes.ePrefabTypes ePrefabType, FillTrace pFillTrace, PieceSetData pPSD )
	{
		BoardModsAndPiece boardMods = new BoardModsAndPiece ( pPrefab, ePrefabType, pPSD );
		UnityEngine.GameObject pPieceObject = Prefabber.Build ( pPrefab.gameObject, Puzzle.get.transform, true );
		pPieceObject.transform.position = UnityEngine.Vector3.forward * 100.0f;
		PuzzlePiece pPiece = pPieceObject.GetComponent<PuzzlePiece>();
		pPiece.Setup ( boardMods );
		pFillTrace.SetPuzzlePiece ( pPiece );

		pPiece.StartFill();
	}

	private void SetupMatchFillMetaData ( List< FillTrace > pRemainingFillTraceList, MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard )
	{
		m_pRemainingFillTraceInfoDictionary.Clear();
		foreach ( FillTrace pFillTrace in pRemainingFillTraceList )
		{
			FillTraceMetaInfo pMeta = new FillTraceMetaInfo();
			pMeta.m_pFillTrace = pFillTrace;

			// The piece set comes from the trace's second step, so each trace needs at least two
			// steps. The final spot selects the simple-board cell the piece lands in.
			BoardSpot pOriginalSpot = pFillTrace.steps[1].bs;
			pMeta.m_pPSD = Puzzle.get.puzzleLevelData.GetPieceSetData ( pOriginalSpot );

			BoardSpot pFinalSpot = pFillTrace.bsLast;
			int nFinalSpotSimpleIndex = pSimpleBoard.CalcIndex ( pFinalSpot.coordinates );
			pMeta.m_pSimpleSpot = pSimpleBoard.m_pSpots[nFinalSpotSimpleIndex];
			pMeta.m_bFinalSpotScrollClipped = pFinalSpot.isScrollClipped;

			// Add throws if the list holds the same trace twice.
			m_pRemainingFillTraceInfoDictionary.Add ( pFillTrace, pMeta );
		}
	}

	/// <summary>
	/// Builds one candidate fill on the shared simple board and scores it. The board keeps this
	/// test's pieces until the next test overwrites the same spots.
	/// </summary>
	private FillTest PerformFillTest ( MatchThree.CBoardAnalyzer pBoardAnalyzer, MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard )
	{
		FillTest pFillTest = new FillTest();

		//Reset for this test
		if ( m_bDebugLog )
		{
			m_pTestMatchBlockCountDictionary.Clear();
		}
		//Set the board up with temp pieces
		foreach ( KeyValuePair< FillTrace, FillTraceMetaInfo > pKVP in m_pRemainingFillTraceInfoDictionary )
		{
			//Skip clipped final spots
			if(pKVP.Value.m_bFinalSpotScrollClipped)
				continue;

			PieceSetData pPSD = pKVP.Value.m_pPSD;
			//Dirty extra rando, so we dont match determinace in PieceSetRandomNumberSequence
			PiecePrefabInfo pPrefabInfo = pPSD.next;
			FillPieceInfo pFillPieceInfo = new FillPieceInfo();
			pFillPieceInfo.m_ePrefabType = pPrefabInfo.m_ePrefabType;
			pFillPieceInfo.m_pPrefab = pPrefabInfo.m_pPuzzlePiece;
			pFillPieceInfo.m_pPSD = pPSD;

			// Writes the candidate into the trace's final simple spot so the analyzer sees it.
			// Clipped traces were skipped above and get no entry in this test's fill dictionary.
			pKVP.Value.m_pSimpleSpot.SetFromPuzzlePiece ( pPrefabInfo.m_pPuzzlePiece );
			pFillTest.m_pAllFillDictionary.Add ( pKVP.Key, pFillPieceInfo );
		}
		//Find matches
		m_pTestMatchBlockList.Clear();

		pBoardAnalyzer.CalcMatches ( m_pTestMatchBlockList, pSimpleBoard, true );
		//Apply score data to fill test
		ApplyMatchScoreData(pFillTest, m_pTestMatchBlockList, m_pMatchScoreDataDictionary);

		//Debug log output
		if ( m_bDebugLog )
		{
			// Adds per-type counts of immediate matches as "label: count, " pairs.
			foreach ( KeyValuePair< MatchThree.EMatchType, int > kvp in m_pTestMatchBlockCountDictionary )
			{
				MatchScoreData pScoreData = null;
				m_pMatchScoreDataDictionary.TryGetValue ( kvp.Key, out pScoreData );
				if ( pScoreData != null )
				{
					pFillTest.m_sDebugLog += ( pScoreData.m_sDebug + ": " + kvp.Value + ", " );
				}
			}
		}

		//Reset for next test
		if ( m_bDebugLog )
		{
			// Cleared so that the potential pass counts and logs its own types separately.
			m_pTestMatchBlockCountDictionary.Clear();
		}

		// Calculate Potential Match Score
		CalcPotentialMatchData ( pFillTest, pBoardAnalyzer, pSimpleBoard );

		return pFillTest;
	}

	/// <summary>
	/// Adds the scorer's value for each matched block whose type has score data. An empty list adds
	/// 0.
	/// </summary>
	private void ApplyMatchScoreData(FillTest pFillTest, List<MatchThree.CBoardAnalyzer.CMatchBlock> pMatchBlockList, Dictionary<MatchThree.EMatchType, MatchScoreData> pScoreDataDictionary)
	{
		float fMatchScore = 0.0f;

		SetDynamicDifficultyScoreForObjective();
		
		//Create score from result
		foreach ( MatchThree.CBoardAnalyzer.CMatchBlock pMatchBlock in pMatchBlockList )
		{
			MatchThree.EMatchType eMatchType = pMatchBlock.m_eMatchType;
			
			MatchScoreData pScoreData = null;
			pScoreDataDictionary.TryGetValue ( eMatchType, out pScoreData );
			if ( pScoreData != null )
			{
				fMatchScore += m_DynamicDifficultyScore.GetScore ( pMatchBlock, pScoreData );
			}
			
			//Store count for debug
			if ( m_bDebugLog )
			{
				int nCount = 0;
				m_pTestMatchBlockCountDictionary.TryGetValue ( eMatchType, out nCount );
				nCount++;
				m_pTestMatchBlockCountDictionary[eMatchType] = nCount;
			}
		}

		pFillTest.m_fScore += fMatchScore;
	}
	
	/// <summary>
	/// If the puzzle is already building potential moves, this step is skipped and the test keeps
	/// only its immediate score.
	/// </summary>
	private void CalcPotentialMatchData ( FillTest pFillTest, MatchThree.CBoardAnalyzer pBoardAnalyzer, MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard )
	{
		if ( Puzzle.get.IsBuildingPotentialMoves ( ) )
		{
			return;
		}

		m_pTestPotentialSwapBestBlockDictionary.Clear();

		// The analyzer's potential-match list is cleared and rebuilt from this test's simple
		// board, replacing what it held before.
		pBoardAnalyzer.ClearPotentialMatches();

		pBoardAnalyzer.BuildPotentialMatches ( 120, pSimpleBoard, true, false );

		//Find potential matches
		List< MatchThree.CBoardAnalyzer.CPotentialMatch > pPotentialMatchList = Puzzle.get.MatchThree_GetBoardAnalyzer().GetPotentialMatches ();
		// A null list leaves the score unchanged.
		if ( pPotentialMatchList == null )
		{
			return;
		}

		// For all Potential Matches between two Cpairs
		//  find the Match Blocks that use that Potential Match, 
		//  use the Biggest Match Block only.
		//  Add that Match Block Score to the FillTest Score
		foreach ( MatchThree.CBoardAnalyzer.CPotentialMatch pPotentialMatch in pPotentialMatchList )
		{
			// Note: The following if statement happens for Blocks that contain a single guy, etc.
			if ( pPotentialMatch.m_pBlocks == null )
			{
				continue;
			}

			// Don't check Merge moves since we don't want to give points for those!!
			if ( pPotentialMatch.m_bMerge == true )
			{
				continue;
			}

			// Both ends of the swap are credited, and each keeps only its best block across all
			// potential matches.
			AttemptUpdatePotentialSwapBestBlock ( pPotentialMatch.m_crFrom, pPotentialMatch.m_pBlocks );
			AttemptUpdatePotentialSwapBestBlock ( pPotentialMatch.m_crTo, pPotentialMatch.m_pBlocks );
		}

		float fPotentialScore = 0.0f;
		foreach ( KeyValuePair< CRPair, MatchThree.CBoardAnalyzer.CMatchBlock > kvp in m_pTestPotentialSwapBestBlockDictionary )
		{
			MatchThree.EMatchType eMatchType = kvp.Value.m_eMatchType;
			MatchScoreData pScoreData = null;
			m_pPotentialMatchScoreDataDictionary.TryGetValue ( eMatchType, out pScoreData );
			if ( pScoreData != null )
			{
				// Potential scores are flat per-type values and do not go through
				// m_DynamicDifficultyScore.
				fPotentialScore += pScoreData.m_fScore;
			}

			//Store count for debug
			if ( m_bDebugLog )
			{
				int nCount = 0;
				m_pTestMatchBlockCountDictionary.TryGetValue ( eMatchType, out nCount );
				nCount++;
				m_pTestMatchBlockCountDictionary[eMatchType] = nCount;
			}
		}
		pFillTest.m_fScore += fPotentialScore;

		//Debug log output
		if ( m_bDebugLog )
		{
			foreach ( KeyValuePair< MatchThree.EMatchType, int > kvp in m_pTestMatchBlockCountDictionary )
			{
				MatchScoreData pScoreData = null;
				m_pPotentialMatchScoreDataDictionary.TryGetValue ( kvp.Key, out pScoreData );
				if ( pScoreData != null )
				{
					pFillTest.m_sDebugLog += ( pScoreData.m_sDebug + ": " + kvp.Value + ", " );
				}
			}
		}
	}
	
	/// <summary>
	/// Starts from the block already stored for this cell, so the best block is kept across calls
	/// within one test. A block counts as better only if its match-type enum value is larger.
	/// Nothing is stored when no block contains the cell.
	/// </summary>
	private void AttemptUpdatePotentialSwapBestBlock ( CRPair oTest, List< MatchThree.CBoardAnalyzer.CMatchBlock > pMatchBlockList )
	{
		MatchThree.CBoardAnalyzer.CMatchBlock pExistingBestMatchBlock = null;
		m_pTestPotentialSwapBestBlockDictionary.TryGetValue ( oTest, out pExistingBestMatchBlock );
		foreach ( MatchThree.CBoardAnalyzer.CMatchBlock pMatchBlock in pMatchBlockList )
		{
			//Find if the from is in this block, only add if it make it better
			//This assumes that 'pMatchBlockList' did not contain the 'from' designated blocks
			//(i.e. you only get one bonus per 'from' designation)
			bool boFromInBlock = false;
			foreach ( MatchThree.CBoardAnalyzer.CSpan pSpan in pMatchBlock.m_pSpanList )
			{
				if ( pSpan.Contains ( oTest ) )
				{
					boFromInBlock = true;
					break;
				}
			}
			if ( boFromInBlock )
			{
				//NOTE: Assume pMatchBlock is viable, since that seems to be verified in other code
				if ( pExistingBestMatchBlock == null || pMatchBlock.m_eMatchType > pExistingBestMatchBlock.m_eMatchType )
				{
					pExistingBestMatchBlock = pMatchBlock;
				}
			}
		}
		if ( pExistingBestMatchBlock != null )
		{
			m_pTestPotentialSwapBestBlockDictionary[oTest] = pExistingBestMatchBlock;
		}
	}

	/// <summary>
	/// A score value paired with a label that is used only in the debug log.
	/// </summary>
	public class MatchScoreData
	{
		public MatchScoreData ( float fScore, string sDebug )
		{
			m_fScore = fScore;
			m_sDebug = sDebug;
		}
		
		public float m_fScore;
		public string m_sDebug;
	}
	
	/// <summary>
	/// What CreatePiece needs for one trace in a test: the prefab, its type and the piece set it
	/// came from.
	/// </summary>
	private class FillPieceInfo
	{
		public PuzzlePiece m_pPrefab;
		public CommonLevelSetRes.ePrefabTypes m_ePrefabType;
		public PieceSetData m_pPSD;
	}

	/// <summary>
	/// Per-trace data built once per batch and shared by every test.
	/// </summary>
	private class FillTraceMetaInfo
	{
		public FillTrace m_pFillTrace;
		public PieceSetData m_pPSD;
		public bool m_bFinalSpotScrollClipped;
		public MatchThree.CBoardAnalyzer.CSimpleSpot m_pSimpleSpot;
	}
	
	/// <summary>
	/// One candidate: its total score from immediate and potential matches, and the piece chosen
	/// for each unclipped trace.
	/// </summary>
	private class FillTest
	{
		public float m_fScore;
		public Dictionary< FillTrace, FillPieceInfo > m_pAllFillDictionary = new Dictionary<FillTrace, FillPieceInfo>();

		public string m_sDebugLog = string.Empty;
	}
}

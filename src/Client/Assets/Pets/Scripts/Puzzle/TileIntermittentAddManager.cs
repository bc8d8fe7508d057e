using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using leash.core.logging;
using System.Linq;

/// <summary>
/// Manages the Intermittent Add Puzzle Level data.
/// </summary>
public class TileIntermittentAddManager : MonoBehaviour {

    /// <summary>
    /// Keeps track of data during a puzzle about specific intermittent add puzzle level data.
    /// </summary>
    private class Tracker
    {
        public PuzzleLevel.TileIntermittentAddData m_pData;
        public int m_nNextIntervalCounter; //used to track when item will next spawn
        public int m_nStartMoveCounter; //stores the moveevent's movesLeft at the start of the puzzle
        public int m_nNextInterval; //stores the next interval that will be needed for reset
        public List<int> m_PenaltyMoves; // Moves that have to be completed before the next climber can be spawned
        private int m_CurrentSpawnIndex;
        private List<int> m_SpawnTimes; // All the times that a new spawn can be spawned according to the selected probabilities
        private ZEventBank m_EventBank;

        public Tracker(PuzzleLevel.TileIntermittentAddData pData)
        {
            this.m_pData = pData;
            SetupSpawnRanges();
            m_PenaltyMoves = new List<int>();

            // The parsed coordinate list is rebuilt on the shared level data each time a tracker
            // is made.
            pData.m_pValidCRPairList = new List<CRPair>();
            foreach (string data in pData.m_ValidCoordinates)
            {
                pData.m_pValidCRPairList.Add(new CRPair(data));
            }

            m_EventBank = new ZEventBank();
            m_EventBank.Add(
                ZEventBank.Listener<PuzzlePieceDestroyed>(OnPieceDestroyed)
                );
        }

        public bool IsUnderPenalty
        {
            get
            {
                return m_PenaltyMoves.Any();
            }
        }

        public int CurrentSpawnTime
        {
            get
            {
                return m_SpawnTimes[m_CurrentSpawnIndex];
            }
        }

        public int CurrentSpawnIndex
        {
            get
            {
                return m_CurrentSpawnIndex;
            }
        }

        public void SetupSpawnRanges()
        {
            m_CurrentSpawnIndex = 0;
            m_SpawnTimes = new List<int>();
            int rangesCount = m_pData.m_SpawnRanges.Count;
            // A missing range only logs. Setup continues with the fallback below.
            s_Log.Assert(rangesCount > 0, "SetupSpawnRanges", "Puzzle Level '{0}' Is using TileIntermittentData but no Spawn Ranges are set. " +
                "Defaulting to always spawn.", Puzzle.@get.puzzleLevelData.PuzzleLevel.name);
            if (rangesCount > 0)
            {
                foreach (var data in m_pData.m_SpawnRanges)
                {
                    if(DynamicDifficultyManager.@get != null && DynamicDifficultyManager.@get.IsEnabled())
                    {
                        m_SpawnTimes.Add(DynamicDifficultyManager.@get.GetDynamicDifficultyChosenTime(data.m_EndTime, data.m_StartTime));
                    }
                    else
                    {
                        // Linear seeded RNG
                        m_SpawnTimes.Add(PuzzleRandomNumberSequence.Get().Range(data.m_EndTime, data.m_StartTime + 1)); 
                    }
                }
            }
            else
            {
                // With no ranges, the time equals the current moves left, so the first check
                // spawns at once.
                m_SpawnTimes.Add(Puzzle.@get.movesEvent.movesLeft);
            }

            // Sorted from highest to lowest, that way we always hit the last value before spawning
            m_SpawnTimes.Sort((a,b) => b - a);
        }

        public void UpdatePenaltyCounts()
        {
            for (int i = 0; i < m_PenaltyMoves.Count; i++)
            {
                m_PenaltyMoves[i] = m_PenaltyMoves[i] - 1;
            }
        }

        public int FindFirstCompletePenalty()
        {
            for (int i = 0; i < m_PenaltyMoves.Count; i++)
            {
                if (m_PenaltyMoves[i] <= 0)
                {
                    return i;
                }
            }

            return -1;
        }

        public void IncrementSpawnIndex()
        {
            // The index stops at the last time. Moves-left keeps falling, so once that time is
            // passed every later move qualifies, until penalties, the type cap or the objectives
            // block it.
            m_CurrentSpawnIndex = Mathf.Min(m_CurrentSpawnIndex + 1, m_SpawnTimes.Count - 1);
        }

        public void ClearEventBank()
        {
            if (m_EventBank != null)
            {
                m_EventBank.RemoveAll();
                m_EventBank = null;
            }
        }

        private void OnPieceDestroyed(PuzzlePieceDestroyed e)
        {
            if (e.type == PuzzlePieceDestroyed.types.climberExited)
            {
                // For example, a penalty of 2 is stored as 3 and finishes on the third move
                // checked.
                m_PenaltyMoves.Add(m_pData.m_PenaltyAmount + 1); // +1 due to when this event fires it is next frame. 
            }
        }
    }

    private static readonly LogEmitter s_Log = new LogEmitter(leash.core.logging.LogGroups.Game, "TileIntermittentAddManager");
    List<Tracker> m_pTrackerList = new List<Tracker>();
    HashSet<BoardSpot> m_pUsedForReplacementBoardSpots = new HashSet<BoardSpot>();

    /// <summary>
    /// Setups the trackers for the saved TileIntermittentAddData
    /// </summary>
    void Start()
    {
        // Fill entries and entries without coordinates get no tracker.
        foreach (PuzzleLevel.TileIntermittentAddData pData in Puzzle.@get.puzzleLevelData.PuzzleLevel.m_TileIntermittentAddData)
        {
            if (pData.m_IsFill)
            {
                continue;
            }

            if (pData.m_ValidCoordinates.Count <= 0)
            {
                continue;
            }

            Tracker pTracker = new Tracker(pData);
            m_pTrackerList.Add(pTracker);
        }
    }

    private void OnDisable()
    {
        foreach (Tracker tracker in m_pTrackerList)
        {
            // Unsubscribes each tracker's piece-destroyed listener.
            tracker.ClearEventBank();
        }
    }

    /// <summary>
    /// Attaches the TileAdd PerformNextMoveDelegate
    /// </summary>
    /// <param name="pNextMoveOperation">pNextMoveOperation.</param>
    public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
    {
        pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
    }

    /// <summary>
    /// Compares a specific Intermittent Add Tracker and spawns a Piece in back on the board.
    /// </summary>
    /// <param name="pTracker">Intermittent Add Tracker</param>
    /// <param name="pNextMoveOperation">Next Move Operaiton to add a hold.</param>
    private void CheckTrackerAndSpawn(Tracker pTracker, PuzzleNextMoveOperation pNextMoveOperation)
    {
        bool doSpawn = false;

        // While any penalty is pending, the spawn schedule is ignored. Each move lowers all
        // counts, and one finished penalty allows a spawn without advancing the spawn index.
        if (pTracker.IsUnderPenalty)
        {
            pTracker.UpdatePenaltyCounts();
            int firstDone = pTracker.FindFirstCompletePenalty();
            if (firstDone >= 0)
            {
                pTracker.m_PenaltyMoves.RemoveAt(firstDone);
            }
            else
            {
                return;
            }
        }
        else if (pTracker.CurrentSpawnTime >= Puzzle.@get.movesEvent.movesLeft)
        {
            doSpawn = true;
        } else
        {
            return;
        }

        string id = pTracker.m_pData.m_ID;
        PieceSetData pPieceSetData = Puzzle.@get.puzzleLevelData.GetPieceSetData(id);
        if (pPieceSetData == null)
        {
            return;
        }

        // This counts the pieces already on the board from the same piece set. Reaching the cap
        // skips the spawn.
        if (pTracker.m_pData.m_MaxOfType > 0)
        {
            int count = 0;
            foreach (PuzzlePiece pPuzzlePiece in Puzzle.@get.allPieces)
            {
                if (pPuzzlePiece.psd != null && pPuzzlePiece.psd.pieceSetBase != null &&
                    pPuzzlePiece.psd.pieceSetBase.m_ID == id)
                {
                    count += 1;
                }
            }
            if (pTracker.m_pData.m_MaxOfType > 0 && count >= pTracker.m_pData.m_MaxOfType)
            {
                return;
            }
        }

        if (ObjectiveManager.HasObjectives && !ObjectiveManager.@get.ExternalRespawner_ShouldRespawnPieceSetID(id, pTracker.m_pData.m_MaxOfType))
        {
            return;
        }

        List<BoardSpot> pBoardSpots = new List<BoardSpot>();

        foreach(CRPair pPair in pTracker.m_pData.m_pValidCRPairList)
        {
            BoardSpot pBS = Puzzle.@get.GetBoardSpot(pPair);
            if (pBS == null)
            {
                continue;
            }
            if (pBS.offBoard || pBS.moveable == false)
            {
                continue;
            }
            PuzzlePiece p = pBS.puzzlePiece;
            // Spots holding unavailable pieces, climbers or clocks are never replaced.
            if(p != null && (p.IsAvailable == false || p.IsClimber() == true || p.IsClock() == true ))
            {
                continue;
            }
            if (m_pUsedForReplacementBoardSpots.Contains(pBS))
            {
                continue;
            }
            pBoardSpots.Add(pBS);
        }

        if (pBoardSpots.Count <= 0)
        {
            return; //don't do anything, there are no valid spots
        }

        // The index advances only for a scheduled spawn that found a spot. A blocked scheduled
        // spawn is tried again on the next move.
        if (doSpawn)
        {
            pTracker.IncrementSpawnIndex();
        }

        BoardSpot pBoardSpotToReplaceIn = pBoardSpots.RandomElement(PuzzleRandomNumberSequence.Get());

        PiecePrefabInfo pPrefabInfo = pPieceSetData.next;

        BoardModsAndPiece pBMP = new BoardModsAndPiece(pPrefabInfo.m_pPuzzlePiece, 
            pPrefabInfo.m_ePrefabType, pPieceSetData);

        // The spot is reserved now because the replacement happens 0.25 s later. Without this,
        // another tracker this move could pick the same spot.
        m_pUsedForReplacementBoardSpots.Add(pBoardSpotToReplaceIn); //don't use this spot again.

        if (pTracker.m_pData.m_ReplaceColor)
        {
            // This uses the piece currently on the spot, before it is replaced. An empty spot
            // leaves the prefab type unchanged.
            AdjustClimberPrefabBasedOnMatchingPieceType(pBoardSpotToReplaceIn.puzzlePiece, pBMP);
        }

        StartCoroutine(crTileReplace(pBoardSpotToReplaceIn, pBMP, pNextMoveOperation));
    }

    public void AdjustClimberPrefabBasedOnMatchingPieceType(PuzzlePiece pp, BoardModsAndPiece bmp)
    {
        if (bmp != null && pp != null)
        {
            // This relies on the climber prefab types following ClimberPieceRed in the same order
            // as the matching piece types. For example, matching type 2 maps to ClimberPieceRed +
            // 2.
            bmp.m_ePrefabType = ((CommonLevelSetRes.ePrefabTypes)((int)CommonLevelSetRes.ePrefabTypes.ClimberPieceRed + (int)pp.m_MatchingPieceType));
        }
    }

    /// <summary>
    /// Coroutine for placing the piece back on the board. Slight delay for animations.
    /// </summary>
    /// <param name="pBoardSpotToReplaceIn">BoardSpot that will get the new item placed on it.</param> 
    /// <param name="pBMP">New Replanishment item.</param>
    /// <param name="pNextMoveOperation">Add a hold to this NextMoveOperation.</param>
    /// <returns>IEnumerator</returns>
    private IEnumerator crTileReplace(BoardSpot pBoardSpotToReplaceIn, BoardModsAndPiece pBMP, PuzzleNextMoveOperation pNextMoveOperation)
    {
        // The hold keeps the next-move operation open until the delayed replacement is done.
        pNextMoveOperation.AddHold();
        yield return new WaitForSeconds(0.25f);
        Puzzle.@get.ReplacePiece(pBoardSpotToReplaceIn, pBMP);
        pNextMoveOperation.RemoveHold();
    }

    /// <summary>
    /// Delegate called after a move to perform a replace on certain Intermittent Add Puzzle Level Data.
    /// </summary>
    /// <param name="pNextMoveOperation">Parent PuzzleNextMoveOperation which is includes this delegate</param>
    private void PerformNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
    {
        // Reservations last for one move, so spots can be reused on the next one.
        m_pUsedForReplacementBoardSpots.Clear();
        foreach (Tracker pTracker in m_pTrackerList)
        {
            CheckTrackerAndSpawn(pTracker, pNextMoveOperation);
        }
    }
}

#define ENABLE_LOG_ERROR

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;
using leash.core.behaviour;

/// <summary>
/// Puzzle is the heart of the GamePlay scene. It is responsible for maintaining all the structures
/// relating to the gameboard; pieces, matching, swapping, power-ups and more.
/// </summary>
public partial class Puzzle : BaseBehaviour
{
    #region Animate To Target Mods

    private void OnAnimateToTargetCompleteEvent(AnimateToTargetCompleteEvent e)
    {
        PuzzlePiece oPiece = null;
        // The lookup is keyed by the animated prop's transform. The entry is removed even when the
        // piece is already gone, so finished animations never leave stale keys.
        if (m_HiddenDoggyBags != null && e != null && e.prop != null && e.prop.transform != null && m_HiddenDoggyBags.TryGetValue(e.prop.transform, out oPiece))
        {
            if (oPiece != null && oPiece.gameObject != null)
            {
                PuzzleLevelGameRes.MovesLeftReward oReward = puzzleLevelData.PuzzleLevelGameRes.m_MovesLeftReward;
                if (oReward != null && oReward.m_RewardEndingFX)
                {
                    GameObject oFx = Prefabber.Build(oReward.m_RewardEndingFX, oPiece.gameObject.transform, false);
                    // The effect is parented to the piece with scale forced to one, independent of
                    // the prefab's own scale.
                    oFx.transform.localScale = Vector3.one;
                }
                oPiece.gameObject.transform.localScale = Vector3.one;
                AIUtils.SetLayerRecursive(oPiece.gameObject, m_nUnoccludedObjectLayer);
            }
            m_HiddenDoggyBags.Remove(e.prop.transform);
        }
    }

    #endregion // Animate To Target Mods

    #region Board

    /// <summary>
    /// Wrapper for fetching several BoardCell(s) <para/>
    /// Puzzle.GetBoardCells(CRPair, CRPair)
    /// </summary>
    public List<BoardCell> GetBoardCells(CRPair crMin, CRPair crMax)
    {
        List<BoardCell> boardCells = new List<BoardCell>();
        foreach (CRPair cr in CRPair.BlockSet(crMin, crMax))
        {
            BoardCell bc = GetBoardCell(cr);
            if (bc != null)
                boardCells.Add(bc);
        }
        return boardCells;
    }

    /// <summary>
    /// Wrapper for Puzzle.GetBoardCell(CRPair)
    /// </summary>
    public BoardCell GetBoardCell(CRPair cr)
    {
        // Row-major flat index: with cols=9, col 2 row 3 maps to 29. The range check must cover
        // the column too, because col 9 row 3 would wrap to index 36 (col 0 of row 4).
        return (InRange(cr)) ? boardCells[cr.col + (cr.row * cols)] : null;
    }

    /// <summary>
    /// Fetches the BoardSpot from a local position
    /// </summary>
    public BoardSpot GetBoardSpot(Vector2 vLocalPos)
    {
        return GetBoardSpot(LocalPosToCR(vLocalPos));
    }

    /// <summary>
    /// Returns the BoardSpot equivalent of the flat-index type system.
    /// </summary>
    public BoardSpot GetBoardSpot(int nIndex)
    {
        // Checked against the list length rather than rows*cols.
        if (nIndex < 0 || nIndex >= board.Count) return null;
        return board[nIndex];
    }

    /// <summary>
    /// Returns the index of a CRPair; the flat-index type system.
    /// </summary>
    public int CRPairToIndex(CRPair cr)
    {
        return cr.col + (cr.row * cols);
    }

    public int CRPairToIndex(ref CRPair cr)
    {
        return cr.col + (cr.row * cols);
    }

    public int GetIndex(int nCol, int nRow)
    {
        return nCol + (nRow * cols);
    }

    /// <summary>
    /// Get Board Spot from specific colum and row
    /// If the index is out of range, return null from specific spot
    /// </summary>
    public BoardSpot GetBoardSpot(int nCol, int nRow)
    {
        return (InRange(nCol, nRow)) ? GetBoardSpotFast(nCol + (nRow * cols)) : null;
    }

    /// <summary>
    /// Get Board Spot from specific index
    /// </summary>
    public BoardSpot GetBoardSpotFast(int nIndex)
    {
        // No bounds check; an index outside the board list throws.
        return board[nIndex];
    }

    /// <summary>
    /// Returns the BoardSpot of a valid CRPair. Or null if it's not valid
    /// </summary>
    public BoardSpot GetBoardSpot(CRPair cr)
    {
        return (InRange(cr)) ? GetBoardSpotFast(cr.col + (cr.row * cols)) : null;
    }

    /// <summary>
    /// Returns the BoardSpot of a Trusted CRPair. Not bounds checked!
    /// </summary>
    public BoardSpot GetBoardSpotFast(CRPair cr)
    {
        return GetBoardSpotFast(CRPairToIndex(cr));
    }

    public BoardSpot GetBoardSpotFast(ref CRPair cr)
    {
        return GetBoardSpotFast(CRPairToIndex(cr));
    }
    /// <summary>
    /// IEnumerable wrapper for GetBoardSpot(CRPair). An easy call for looping through a block of CRs
    /// </summary>
    public IEnumerable<BoardSpot> GetBoardSpots(CRPair crMin, CRPair crMax)
    {
        foreach (CRPair cr in CRPair.BlockSet(crMin, crMax))
        {
            BoardSpot bs = GetBoardSpot(cr);
            if (bs != null) yield return bs;
        }
    }

    /// <summary>
    /// Writes over the specific location of a BoardSpot. Pieces don't move themselves, you need to update
    /// the board with this function; it's the only 1-way valid ticket. Is a trusted call so doesn't range-check
    /// </summary>
    void SetBoardSpot(BoardSpot bs, CRPair cr)
    {
        // Not range-checked: bs must be non-null and cr on the board. The board slot, the spot's
        // coordinates and its cell's back-reference are all updated together. Skipping one leaves
        // lookups by position and by cell disagreeing.
        board[cr.col + (cr.row * cols)] = bs;
        bs.SetCoordinates(cr);
        bs.boardCell.boardSpot = bs;
    }

    /// <summary>
    /// Wrapper of Puzzle.GetBoardSpot(CRPair); for quick testing. Returns the PuzzlePiece alone
    /// </summary>
    public PuzzlePiece GetPiece(CRPair cr)
    {
        BoardSpot bs = GetBoardSpot(cr);
        return (bs != null) ? bs.puzzlePiece : null;
    }

    /// <summary>
    /// Optimized (trusted) call to fetch a PuzzlePiece
    /// </summary>
    public PuzzlePiece GetPieceFast(CRPair cr)
    {
        BoardSpot bs = GetBoardSpotFast(cr);
        return bs.puzzlePiece;
    }

    /// <summary>
    /// Bounds check  that a coordinate is within the board
    /// </summary>
    public bool InRange(CRPair a)
    {
        return InRange(a.col, a.row);
    }

    /// <summary>
    /// Bounds check  that a crow-col is within the board
    /// </summary>
    public bool InRange(int nCol, int nRow)
    {
        return (nCol >= 0 && nRow >= 0 && nCol < cols && nRow < rows);
    }

    /// <summary>
    /// Fetches the adjacent pieces around a specific board coordinate
    /// </summary>
    public IEnumerable<PuzzlePiece> PiecesAdjacent(PuzzlePiece p)
    {
        return PiecesAdjacent(p.coordinates);
    }

    /// <summary>
    /// Fetches the adjacent pieces around a specific board coordinate
    /// </summary>
    public IEnumerable<PuzzlePiece> PiecesAdjacent(CRPair cr)
    {
        foreach (CRPair relative in CRPair.m_Relatives)
        {
            // Off-board offsets come back null from GetPiece and are skipped, as are dying pieces.
            // The offsets are the same m_Relatives set BoardSpotsAdjacent uses.
            PuzzlePiece pp = GetPiece(relative + cr);
            if (pp != null && !pp.IsDying)
            {
                yield return pp;
            }
        }
    }

    /// <summary>
    /// Fetches the BoardSpots that are adjacent: west east north south. Corners not included.
    /// </summary>
    public IEnumerable<BoardSpot> BoardSpotsSides(CRPair cr)
    {
        foreach (CRPair side in CRPair.m_Sides)
        {
            CRPair crNow = side + cr;
            if (InRange(crNow))
            {
                yield return board[crNow.col + (crNow.row * cols)];
            }
        }
    }

    /// <summary>
    /// Fetches the BoardSpots that are adjacent: includes diagonals
    /// </summary>
    public IEnumerable<BoardSpot> BoardSpotsAdjacent(CRPair cr)
    {
        foreach (CRPair adj in CRPair.m_Relatives)
        {
            CRPair crNow = adj + cr;
            if (InRange(crNow))
            {
                yield return board[crNow.col + (crNow.row * cols)];
            }
        }
    }

    /// <summary>
    /// Fetches the BoardSpots in a perfect square around the central URow-UCol coordinates
    /// </summary>
    public IEnumerable<BoardSpot> BoardSpotsWithinDistance(CRPair cr, int nDistance)
    {
        // A square of side 2*nDistance+1 clipped to the board. A distance of 1 gives up to 9 spots
        // including the centre; a negative distance gives none.
        for (int nRow = cr.row - nDistance; nRow <= cr.row + nDistance; nRow++)
        {
            for (int nCol = cr.col - nDistance; nCol <= cr.col + nDistance; nCol++)
            {
                if (InRange(nCol, nRow))
                {
                    yield return board[nCol + (nRow * cols)];
                }
            }
        }
    }

    /// <summary>
    /// Returns the BoardSpots associated with all the pieces of a certain matching type. This
    /// function returns the true position and doesn't slide before a fill has completed
    /// </summary>
    public IEnumerable<BoardSpot> AvailableBoardSpotsOfPieceType(PuzzlePiece.eMatchingPieceType ePieceType)
    {
        // Iterates a copy of allPieces, so the caller can add or remove pieces between yields
        // without invalidating the enumeration.
        foreach (PuzzlePiece pp in allPieces.ToList())
        {
            if (pp.IsAvailable && !pp.IsBlocked && pp.m_MatchingPieceType == ePieceType && !pp.IsSpecialPiece)
            {
                yield return pp.boardSpot;
            }
        }
    }

    /// <summary>
    /// Returns the Board Spots associated with all the pieces of any matching piece type, 
    /// this function returns the true position and doesn't slide before a fill has completed
    /// </summary>
    public IEnumerable<BoardSpot> AvailableBoardSpotsThatHaveMatchingPieceTypes()
    {
        foreach (PuzzlePiece pp in allPieces.ToList())
        {
            if (  pp.IsAvailable 
               && !pp.IsBlocked
               && pp.m_MatchingType == PuzzlePiece.eMatchingTypes.matching 
               && pp.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none
               && !pp.IsSpecialPiece)
            {
                yield return pp.boardSpot;
            }
        }
    }

    /// <summary>
    /// Getting OtherAvailableBoardSpotsOfPieceType, This function iterates the pieces on the board
    /// and returns the spots of all the pieces of a certain matching type that are NOT the provided boardspot
    /// </summary>
    public IEnumerable<BoardSpot> OtherAvailableBoardSpotsOfPieceType(BoardSpot bs, PuzzlePiece.eMatchingPieceType ePieceType)
    {
        foreach (PuzzlePiece pp in allPieces.ToList())
        {
            if (pp.IsAvailable && pp.m_MatchingPieceType == ePieceType)
            {
                // A null bs excludes nothing. Unlike the other queries, this one does not filter
                // out blocked or special pieces.
                if (bs == null || pp.boardSpot != bs) yield return pp.boardSpot;
            }
        }
    }

    public IEnumerable<BoardSpot> AllBoardSpots()
    {
        foreach (PuzzlePiece pp in allPieces.ToList())
        {
            yield return pp.boardSpot;
        }
    }

    /// <summary>
    /// returns a random matching piece type on the board to ignore.
    /// If typeToIgnore is not defined, there's no filter. Return none if the board is clear of matching pieces
    /// </summary>
    public PuzzlePiece.eMatchingPieceType GetRandomPieceTypeOnBoard(PuzzlePiece.eMatchingPieceType typeToIgnore = PuzzlePiece.eMatchingPieceType.none)
    {
        int nTotalMatchingPieces = 0;
        // Indexed by the enum's int value, so every matching piece type must cast to 0..7 or the
        // increment throws.
        int[] panMatchingPieceTypeTotal = new int[8];
        foreach (PuzzlePiece pp in allPieces)
        {
            if (pp != null && pp.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none && pp.m_MatchingPieceType != typeToIgnore)
            {
                nTotalMatchingPieces++;
                panMatchingPieceTypeTotal[(int)pp.m_MatchingPieceType]++;
            }
        }

        if (nTotalMatchingPieces <= 0) return PuzzlePiece.eMatchingPieceType.none;

        int nRand = PuzzleRandomNumberSequence.Get().Range(0, nTotalMatchingPieces);
        int nIndex = 0;
        // Weighted pick: nRand is walked down the per-type counts until it lands inside one. With
        // counts {0,3,0,2,0,...} and a total of 5, nRand=4 skips index 0 (4>=0), takes off 3 at
        // index 1, skips index 2, and stops at index 3 (1<2). Types with a zero count are never
        // returned, and as long as nRand is below the total the loop ends before index 8.
        while (nRand >= panMatchingPieceTypeTotal[nIndex])
        {
            nRand -= panMatchingPieceTypeTotal[nIndex];
            nIndex++;
        }

        return (PuzzlePiece.eMatchingPieceType)nIndex;
    }

    /// <summary>
    /// returns the most common matching piece type on the board.
    /// If typeToIgnore is not defined, there's no filter. Return none if the board is clear of matching pieces
    /// </summary>
    public PuzzlePiece.eMatchingPieceType GetMostCommonPieceTypeOnBoard(PuzzlePiece.eMatchingPieceType typeToIgnore = PuzzlePiece.eMatchingPieceType.none)
    {
        int nTotalMatchingPieces = 0;
        int[] panMatchingPieceTypeTotal = new int[8];
        foreach (PuzzlePiece pp in allPieces)
        {
            if (pp != null && pp.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none && pp.m_MatchingPieceType != typeToIgnore)
            {
                nTotalMatchingPieces++;
                panMatchingPieceTypeTotal[(int)pp.m_MatchingPieceType]++;
            }
        }

        if (nTotalMatchingPieces <= 0) return PuzzlePiece.eMatchingPieceType.none;

        int nCurrentTotal = -1;
        int nIndex = 0;
        // Strict '>' means a tie goes to the lowest type index. Starting at -1 lets index 0 win
        // the first pass even with a zero count, but because the total is above zero a counted
        // type always overtakes it.
        for (int i = 0; i < 8; i++)
        {
            if (panMatchingPieceTypeTotal[i] > nCurrentTotal)
            {
                nCurrentTotal = panMatchingPieceTypeTotal[i];
                nIndex = i;
            }
        }
        
        return (PuzzlePiece.eMatchingPieceType)nIndex;
    }

    #endregion // Board

    #region Music
    public string GetMusicAssetFromCharacter()
    {
        Puzzle_Character character = m_pPuzzleSceneInstance.GetComponentInChildren<Puzzle_Character>();
        // An empty music name falls back to the default asset below.
        if (character != null && character.m_StartLevelMusic.Length > 0)
        {
            return character.m_StartLevelMusic;
        }

        return "mu_gameplay";
    }

    public Puzzle_Character.Character GetCharacter()
    {
        Puzzle_Character character = m_pPuzzleSceneInstance.GetComponentInChildren<Puzzle_Character>();
        if (character != null)
        {
            return character.m_Character;
        }

        // Invalid when the scene has no Puzzle_Character.
        return Puzzle_Character.Character.Invalid;
    }
    #endregion // Music

    #region PostMove

    IEnumerator crPostMoveProcessor()
    {
        // The board is filled and settled once before any post-move work.
        yield return StartCoroutine(FillAndWait(global::PuzzleLevel.ChainBuilder.eTypes.fill));

        while (true)
        {
            bool bPostFill = false;

            while (m_PostMoveQueue.Count > 0)
            {
                // Pending post-move checks are resolved before each queued mod is dequeued, so
                // check-triggered pieces go off before the next special piece.
                yield return StartCoroutine(crPostMoveChecker());

                PuzzlePieceMod ppm = m_PostMoveQueue.Dequeue();
                if (ppm != null)
                {
                    Log.Assert(ppm.specialPieceLogic != null, "crPostMoveProcessor", "Null SPL: {0}", ppm.name);

                    GlobalLogic.SpecialPieceLogic spl = ppm.specialPieceLogic;

                    yield return StartCoroutine(crSPL(ppm, false, false));

                    // This path runs a fill without waiting for it to settle and sets bPostFill.
                    // That makes a full FillAndWait run once the queues are drained.
                    if (spl.m_NoFillWait)
                    {
                        yield return StartCoroutine(crFill(global::PuzzleLevel.ChainBuilder.eTypes.fill));
                        bPostFill = true;
                        yield return new WaitForSeconds(0.2f);
                    }
                    else
                    {
                        yield return StartCoroutine(FillAndWait(global::PuzzleLevel.ChainBuilder.eTypes.fill));
                    }
                }
            }

            // Each round processes pending pieces, runs one fill step, then pauses 0.2 s before
            // checking again.
            while (m_pPendingPieces.Count > 0)
            {
                yield return StartCoroutine(MatchThree_crProcessPendingPieces());
                yield return StartCoroutine(MatchThree_crRunFillStep(global::PuzzleLevel.ChainBuilder.eTypes.fill));
                yield return new WaitForSeconds(0.2f);
                bPostFill = true;
            }

            yield return StartCoroutine(crPostMoveChecker());

            if (bPostFill)
            {
                yield return StartCoroutine(FillAndWait(global::PuzzleLevel.ChainBuilder.eTypes.fill));
            }

            // Exits only when all three collections are empty. m_pDelayedPieces is not drained in
            // this loop, so the processor keeps looping while it holds anything.
            if (m_PostMoveQueue.Count == 0 && m_pPendingPieces.Count == 0 && m_pDelayedPieces.Count == 0)
            {
                break;
            }
        }
    }


    private IEnumerator crPostMoveChecker()
    {
        while (true)
        {
            PuzzlePiecePostMoveCheckEvent pmc = new PuzzlePiecePostMoveCheckEvent();
            ZEventSystem.Raise(pmc);

            // Repeats until no listener sets the event, so several pieces may be triggered one
            // after another within one post-move check.
            if (!pmc.isSet) break;

            while (anyMoving) yield return null;

            destructionRound++;

            TriggerPiece(pmc.pp);
            HitInfo hitInfo = new HitInfo();

            // Started without being yielded on. The FillAndWait below is what this loop waits on.
            StartCoroutine(BoardSpotHit(pmc.pp.boardSpot, hitInfo, true));
            yield return StartCoroutine(FillAndWait(global::PuzzleLevel.ChainBuilder.eTypes.fill));
        }
    }

    #endregion //PostMove

    #region SPL

    IEnumerator crSPL(PuzzlePieceMod ppm, bool bReuse, bool bUserTriggered)
    {
        if (ppm == null || ppm.specialPieceLogic == null)
        {
            yield break;
        }

        HintReset();

        PuzzlePiece pp = ppm.getPuzzlePiece;
        // Waits until the piece has a nearest board spot or the mod has been triggered. A null
        // piece skips the wait.
        while (pp != null && (pp.boardSpotNearest == null && !ppm.triggered))
        {
            yield return null;
        }

        if (ppm != null)
        {
            SpecialPiece sp = ppm.GetComponent<SpecialPiece>();
            if (sp != null)
            {
                // A special piece already playing is not hit again, and no combo event is raised
                // for it.
                if (sp.isPlaying)
                {
                    yield break;
                }

                sp.Hit(ppm, this, bUserTriggered, bReuse, 0);

                // ComboExecutedEvent is suppressed once the round is over.
                if (!roundOver) ZEventSystem.Raise(new ComboExecutedEvent(ppm.m_Type));
            }
        }
    }

    #endregion // SPL

    public bool activeFTUE { get; private set; }
    public global::leash.game.puzzle.PuzzleFTUESteps activeFTUEStep { get; private set; }
    /// <summary>
    /// Only a selectPowerup step naming this powerup, or a hintFTUE step, allows selection. Every
    /// other case, including no active FTUE, returns false.
    /// </summary>
    bool ActiveFTUEStepCanPowerupSelect(string sPowerup)
    {
        if (!activeFTUE)
        {
            return false;
        }

        if (activeFTUEStep == null)
        {
            return false;
        }

        switch (activeFTUEStep.m_Step)
        {
            case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.selectPowerup:
                {
                    return (activeFTUEStep.m_Powerup == sPowerup);
                }
            case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.hintFTUE:
                {
                    return true;
                }
            case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.usePowerup:
            case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.placePowerup:
            default:
                break;
        }
        return false;
    }

    public IEnumerator crFTUEPopup(GameObject popupPrefab)
    {
        // Presentations are skipped when simulating or when skipping is configured.
        if (TestSetup.IsSimulating || TestSetup.Get.m_SkipPresentations)
        {
            yield break;
        }

        if (popupPrefab == null)
        {
            yield break;
        }

        // The input hold and the pushed back-button entry are released at the end, in reverse
        // order, once the popup instance is cleared.
        Guid ftueHold = HoldInput();
        activeFTUE = true;
        HintEnable(false);
        EnableHintStart(false);
        m_sBackButtonFunction.Add("dismissFTUEPopup");
        
        m_ftuePopupInstance = UIPrefabber.Build(popupPrefab, null);

		leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<global::Assets.Pets.Scripts.IAudioManager>().
            PlaySFX("ui_panel_open",Assets.Pets.Scripts.SFXFlags.None);
            
        //wait for the popup to close
        while (m_ftuePopupInstance != null)
        {            
            yield return null;
        }

		

        AIUtils.PopLast(m_sBackButtonFunction);    
        EnableInput(ftueHold);
        activeFTUE = false;
    }

    public IEnumerator crFTUE(List<global::leash.game.puzzle.PuzzleFTUESteps> ftueSteps)
    {
        if (TestSetup.IsSimulating || TestSetup.Get.m_SkipPresentations)
        {
            yield break;
        }

        if (ftueSteps.Count == 0)
        {
            yield break;
        }

        global::leash.game.IGameManager game = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<global::leash.game.IGameManager>();
        if(game.SelectedLevelRuntime.HasProgress)
        {
            //you got some progress then you should not see the FTUE. 
            //We could have played the level previously and skip the level so you have no swaps left, but got some progress.
            //in that case we don't want to give you FTUE hints
            yield break;
        }

		Log.Assert(game.SelectedLevelRuntime.IsChallengeLevel == false, "crFTUE", "You cannot use a level with a FTUE as a quest challenge");

        // Skips the whole FTUE if any placePowerup step's powerup is still not enabled after
        // FTUEunlock, or any unlockPowerup step's powerup is not an unlock level. Exists stops at
        // the first true, so FTUEunlock is not called for placePowerup steps after that one.
        if (ftueSteps.Exists
            (
                (global::leash.game.puzzle.PuzzleFTUESteps step) => 
                {
                    switch (step.m_Step)
                    {
                        case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.placePowerup:
                        {
                            game.powerupInventory.getInv(step.m_Powerup, false).FTUEunlock();
                            bool bEnabled = game.powerupInventory.getInv(step.m_Powerup, false).enabled;
                            return !bEnabled;
                        }
                        case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.unlockPowerup:
                        {
                            bool bUnlocked = game.powerupInventory.getInv(step.m_Powerup, false).FTUEIsUnlockLevel;
                            return !bUnlocked;
                        }
                        default:
                        break;
                    }

                    return false;
                }
            )
        )
        {
            yield break;
        }

        Guid ftueHold = HoldInput();
        activeFTUE = true;

        HintEnable(false);
        EnableHintStart(false);

        global::leash.game.puzzle.PuzzleFTUESteps ftuePlayOn = null;
        // Walks backwards to find the first step of the trailing run after the last match3,
        // selectPowerup or usePowerup. For {infoOn, match3, infoOn, infoOff} it ends on index 2.
        // If the list ends with one of those three steps, ftuePlayOn stays null.
        for (int i = ftueSteps.Count - 1; i >= 0 ; i--)
        {
            if (ftueSteps[i].m_Step == global::leash.game.puzzle.PuzzleFTUESteps.eSteps.match3 || ftueSteps[i].m_Step == global::leash.game.puzzle.PuzzleFTUESteps.eSteps.selectPowerup || ftueSteps[i].m_Step == global::leash.game.puzzle.PuzzleFTUESteps.eSteps.usePowerup)
            {
                break;
            }
            ftuePlayOn = ftueSteps[i];
        }

		int nStep = 0;
		DateTime lastStepCompleted = DateTime.Now;
        foreach (global::leash.game.puzzle.PuzzleFTUESteps ftue in ftueSteps)
        {
			activeFTUEStep = ftue;
            // Checked after the step is made active, so a quit stops before the step runs and no
            // analytics are logged for it.
            if (progressEvent.quitFail)
            {
                break;
            }

            switch (ftue.m_Step)
            {
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.infoOn:
                {
                    yield return StartCoroutine(crFTUEInfoOn(ftue, ftueHold, ftuePlayOn));
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.infoOff:
                {
                    yield return StartCoroutine(crFTUEInfoOff());
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.match3:
                {
                    yield return StartCoroutine(crFTUEMatch3(ftue, ftueHold, false));
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.unlockPowerup:
                {
                    yield return StartCoroutine(crFTUEUnlockPowerup(ftue));
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.selectPowerup:
                {
                    yield return StartCoroutine(crFTUESelectPowerup(ftue, ftueHold));
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.usePowerup:
                {
                    yield return StartCoroutine(crFTUEUsePowerup(ftue, ftueHold));
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.placePowerup:
                {
                    yield return StartCoroutine(crFTUEPlacePowerup(ftue));
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.hintFTUE:
                {
					bool bSuccess = SetHint();
                    if(bSuccess && hintChain != null)
                    {
                        // Overwrites the step's own m_BoardSpotIndices with the coordinates of the
                        // current hint chain, so this step shows whatever hint SetHint picked at
                        // run time.
                        ftue.m_BoardSpotIndices = hintChain.Select(pp => pp.coordinates).ToList();
						yield return StartCoroutine(crFTUEMatch3(ftue, ftueHold, true));
                    }
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.highlightObjective:
                {
                    UIGameHUD.get.HighlightObjective(0, true);
                }
                break;
                case global::leash.game.puzzle.PuzzleFTUESteps.eSteps.unhighlightObjective:
                {
                    UIGameHUD.get.HighlightObjective(0, false);
                }
                break;
            }
   
			// Logged for every step, including a hintFTUE step that found no hint. The duration is
			// measured from the end of the previous step, before its delay, so it includes that
			// delay.
			AnalyticsEventData oEventData = leash.game.analytics.Analytics.CreateEventData(SynergyTrackingEventType.EVT_USER_TUTORIAL_FUNNEL_EAL);
			if(null != oEventData)
			{
				string puzzlename = game.SelectedLevelRuntime.Tuning.LevelReference.AssetName;

				double numSeconds = (DateTime.Now - lastStepCompleted).TotalSeconds;

				string step = nStep.ToString() + " - " + ftue.m_Step.ToString();

				oEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, puzzlename);
				oEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, step);
				oEventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_DURATION, numSeconds.ToString());

				leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.analytics.IAnalytics>().LogEvent(oEventData);
			}

			nStep++;
			lastStepCompleted = DateTime.Now;
            float fTime = Time.time;
            // Waits up to m_Delay seconds before the next step. This is cut short once input has
            // started after this step finished.
            while (ftue.m_Delay > (Time.time - fTime))
            {
                if (m_fInputStartTime > fTime)
                {
                    break;
                }
                yield return null;
            }
        }

        // Input stays held until any move, selection or powerup in progress has finished.
        while (m_bFinishingMove || !selectedList.empty || m_PowerupInProgress)
        {
            yield return null;
        }

        //input will be cleared by the next move, just make sure no FTUEs are active on it
        EnableInput(ftueHold);
        activeFTUE = false;     
        activeFTUEStep = null;
    }


    IEnumerator crFTUEInfoOn(global::leash.game.puzzle.PuzzleFTUESteps ftue, Guid ftueHold, global::leash.game.puzzle.PuzzleFTUESteps ftuePlayOn)
    {
        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUEDialogOn, ftue.m_BackgroundDimmer));

        // An existing dialog is reused. bnewDialog tells StartDialog whether the dialog was just
        // built.
        bool bnewDialog = m_UIFTUE == null ? true : false;

        if (bnewDialog)
        {
            m_UIFTUE = UIPrefabber.Build(puzzleLevelData.PuzzleLevelSetRes.FTUEInstructions, null);
            goTracker.Add(m_UIFTUE, true, true);

            ZEventSystem.Raise(new UIFTUEAnimateOnOff());
        }

        // Blocks until the dialog is active in the hierarchy; there is no timeout.
        while (!m_UIFTUE.gameObject.activeInHierarchy)
        {
            yield return null;
        }

        UITutorialDialog dialogScript = m_UIFTUE.GetComponentInChildren<UITutorialDialog>();
        if (dialogScript != null)
        {
            dialogScript.StartDialog(leash.game.localization.PetsLocalization.Get("strings", ftue.m_Text), 0.03f, null, bnewDialog, ftue.m_CustomIcon);
            dialogScript.EnableBG(false);
            dialogScript.EnableTapCollision(false);
        }

        yield return null;
    }

    IEnumerator crFTUEInfoOff()
    {
        while (m_UIFTUE != null && !m_UIFTUE.gameObject.activeInHierarchy)
        {
            yield return null;
        }

        if (m_UIFTUE == null)
        {
            yield break;
        }

        // Relies on activeFTUEStep being set, as crFTUE does before running each step.
        if (activeFTUEStep.m_TapToContinue)
        {
            UITutorialDialog dialogScript = m_UIFTUE.GetComponentInChildren<UITutorialDialog>();

            // Polls every 0.2 s. m_tapped is reset afterwards so the next dialog needs a fresh
            // tap.
            while (!dialogScript.m_tapped)
            {
                yield return new WaitForSeconds(0.2f);
                continue;
            }

            dialogScript.m_tapped = false;
        }

        ZEventSystem.Raise(new DialogAnimateStop());

        // Checked again, since the field can be cleared during the waits or the event above.
        if (m_UIFTUE == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(0.2f);

        ZDestroy.Destroy(m_UIFTUE, 0, ZDestroy.Flags.Default);

        // Cleared so the next infoOn builds a new dialog instead of reusing the destroyed one.
        m_UIFTUE = null;
        ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.FTUEDialogOff, true));
    }
}

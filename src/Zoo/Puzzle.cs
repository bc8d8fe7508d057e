using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using leash.core;
using leash.core.subsystems;
using leash.core.behaviour;
using leash.platform;
using leash.platform.schema;
using leash.platform.schema.payload;
using leash.game;
using leash.game.layout.common;
using leash.game.overlay;
using MatchThree;

// A scrolling puzzle that requires legal input from the user before the game will proceed
public partial class Puzzle : BaseBehaviour
{
    /// <summary>
    /// Ends on the first frame anyMovingBS is false; finishes at once if nothing is moving.
    /// </summary>
    IEnumerator MatchThree_crWaitForFill()
    {
        // Wait until all pieces settled
        while (anyMovingBS)
            yield return null;
    }

    //======================
    // Pending Piece System
    //======================

    /// <summary>
    /// Schedule the delayed activation of a special piece in a clocked fashion so that multiple effects are playing at the right times!
    /// </summary>
    /// <param name="pp">Special Piece</param>
    public void MatchThree_EnqueuePendingPiece(PuzzlePiece pp, HitInfo.Source source, bool bPostCascade = false)
    {
        // The special piece enters its pending state at enqueue time, before its hit is processed.
        if (pp.specialPiece != null)
        {
            StartCoroutine(pp.specialPiece.crPending());
        }

        QueuedPiece qp = new QueuedPiece();
        qp.m_PuzzlePiece = pp;
        qp.m_Source = source;

        // Post-cascade pieces go to their own queue; MatchThree_crProcessPendingPieces drains only
        // m_pPendingPieces.
        if (bPostCascade)
        {
            m_pPostCascadePendingPieces.Enqueue(qp);
        }
        else
        {
            m_pPendingPieces.Enqueue(qp);
        }

        // Cleared again when the piece fires in MatchThree_crProcessPendingPieces.
        pp.IsQueuedForHit = true;
    }

    /// <summary>
    /// At regular intervals, process one special piece through the pending queue and activate it with a DESTRUCT event.
    /// </summary>
    IEnumerator MatchThree_crProcessPendingPieces()
    {
        // Only one pending piece fires per call, and only once m_PendingPieceDelay has passed
        // since the last one fired. With a delay of 0.25 and the last trigger at 3.0, the next
        // fires once puzzleTime passes 3.25.
        if ((m_pPendingPieces.Count > 0) &&
            (puzzleTime > m_dLastSpecialPieceTrigger + puzzleLevelData.PuzzleLevelGameRes.m_FillSettings.m_PendingPieceDelay))
        {
            PuzzlePiece pp = null;
            QueuedPiece queuedPiece = null;

            // Entries whose piece is null are discarded until a real piece or an empty queue is
            // reached.
            while ((pp == null) && (m_pPendingPieces.Count > 0))
            {
                queuedPiece = m_pPendingPieces.Dequeue();
                pp = queuedPiece.m_PuzzlePiece;
            }

            if (pp != null)
            {
                // An unavailable piece has already left the queue and does not fire. The trigger
                // time is not reset, so the next call may fire the following entry straight away.
                if (pp.IsAvailable)
                {
                    m_bSpotsHit = true;
                    pp.IsQueuedForHit = false;
                    destructionRound++;
                    {
                        HitInfo hitInfo = new HitInfo(0, 0f, true, false, false, false);
                        hitInfo.m_eSource = queuedPiece.m_Source;
                        StartCoroutine(PuzzlePieceHit(pp, hitInfo));
                    }

                    // The delay is measured from the last piece that actually fired, not from when
                    // it was queued.
                    m_dLastSpecialPieceTrigger = puzzleTime;
                }
            }
        }

        // This coroutine never yields a frame; all its work happens when it is started.
        yield break;
    }

    //=====================
    // Delayed Trigger System
    //=====================

    /// <summary>
    /// triggerTime = the time the hit should be dispatched
    /// </summary>
    public void MatchThree_DelayedTriggerPiece(PuzzlePiece pp, double triggerTime)
    {
        DelayedPieceTrigger c = new DelayedPieceTrigger();
        c.m_triggerTime = triggerTime;
        c.m_pp = pp;
        m_pDelayedPieces.Add(c);

        // Cleared when the trigger fires in MatchThree_crProcessDelayedTriggerPieces.
        pp.IsQueuedForHit = true;
    }

    /// <summary>
    /// Queue delayed triggered so that multiple destructions that all happen at once with the same destroy delay will be staggered slightly so that they don't all fly at the same time.
    /// </summary>
    private IEnumerator MatchThree_crProcessDelayedTriggerPieces()
    {
        // m_bSpotsHit is set whenever any trigger is waiting, even if none is due this call.
        if (m_pDelayedPieces.Count > 0)
        {
            m_bSpotsHit = true;

            int nPiecesHit = 0;

            int it = 0;
            
            //                         -----------------
            // Start queue handling   Delayed triggered
            //                         -----------------

            while (it < m_pDelayedPieces.Count)
            {
                DelayedPieceTrigger c = m_pDelayedPieces[it];
                double dTriggerTime = c.m_triggerTime;

                // Strictly later than the trigger time, so a trigger fires on the first call after
                // its time has passed, never on it.
                if (puzzleTime > dTriggerTime)
                {
                    PuzzlePiece pp = m_pDelayedPieces[it].m_pp;

                    if (pp != null)
                    {
                        pp.IsQueuedForHit = false;
                        pp.DoNotQueue = true;
                        destructionRound++;
                        {
                            HitInfo hitInfo = new HitInfo(0, 0f, false, false, false, false);
                            StartCoroutine(PuzzlePieceHit(pp, hitInfo));
                        }

                        nPiecesHit++;
                    }

                    // Due entries are removed even when their piece is null. Stepping the index
                    // back offsets the increment below, so the entry that slid into this slot is
                    // not skipped.
                    m_pDelayedPieces.RemoveAt(it);
                    it--;
                }

                it++;
            }
        }

        yield break;
    }


    //=====================
    // Prefab Selection System
    //=====================
    /// <summary>
    /// Tries the piece in the lead first, then the pieces of the set in random order.
    /// Prefers a piece that creates a potential match, then one that matches a neighbor,
    /// then one that doesn't cause a match on fill.
    /// ELSE just return the piece in the lead :P
    /// </summary>
    private PiecePrefabInfo MatchThree_SelectPrefabForFill(CRPair crTarget, PieceSetData psd,
                                                           CBoardAnalyzer.CSimpleBoard pSimpleBoard,
                                                           PuzzleLevel.MatchBuilder.eTypes eMode,
                                                           bool bDoNotAllowFillMatches,
                                                           bool bForceOnePotentialMatch)
    {
        PiecePrefabInfo pNonMatchPiece = null;
        PiecePrefabInfo pBestPiece     = null;
        PiecePrefabInfo pNextPiece     = null;

        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();

        // Figure out if the level *before let it* as a piece spot with a potential match.
        bool bBoardHasPotentialMatchBeforeFill = true;

        // Optimization
        if (bForceOnePotentialMatch)
        {
            // This state is unlikely to change with the shuffling of the stack so ...
            bBoardHasPotentialMatchBeforeFill = pBoardAnalyzer.CalcHasPotentialMatches(pSimpleBoard, true);
        }

        // Use a list of shuffled integers to iterate through the list in random order 
        // but leave the main list intact for other potential uses.
        ms_shuffledPieceIndexes.Clear();

        for (int n = 0; n < psd.normalizedSet.Count; n++)
        {
            ms_shuffledPieceIndexes.Add(n);
        }

        AIUtils.Shuffle(ms_shuffledPieceIndexes, PuzzleRandomNumberSequence.Get());

        int n2 = 0;

        // Candidates are psd.next first, then every entry of the normalized set in shuffled order.
        // So at most Count + 1 are tried, and psd.next may be tried twice if it is also in the
        // set. A null psd.next means nothing is tried and null is returned.
        PiecePrefabInfo pAltPiece = psd.next;

        while (pAltPiece != null)
        {
            bool bDoesFillMatch = false;

            // With bDoNotAllowFillMatches false, every candidate counts as non-matching and
            // pNonMatchPiece stays null.
            if (bDoNotAllowFillMatches)
            {
                bDoesFillMatch = pBoardAnalyzer.CalcHasMatchesAfterFill(crTarget, pAltPiece.m_pPuzzlePiece, pSimpleBoard);

                if (!bDoesFillMatch && pNonMatchPiece == null)
                {
                    pNonMatchPiece = pAltPiece;   // 1st non match
                }
            }

            if (!bDoesFillMatch)
            {
                // With bForceOnePotentialMatch false, pBestPiece and pNextPiece stay null. With
                // both flags false the result is always psd.next.
                if (bForceOnePotentialMatch)
                {
                    // If the board already had a potential match before the fill, the first
                    // candidate that makes no fill match wins at once.
                    bool bHasMatch = bBoardHasPotentialMatchBeforeFill || pBoardAnalyzer.CalcHasPotentialMatchesAfterFill(crTarget, pAltPiece.m_pPuzzlePiece, pSimpleBoard, true);

                    if (bHasMatch && pBestPiece == null)  // A fill configuration that CREATES A MATCH!
                    {
                        pBestPiece = pAltPiece;   // 1st non-breaking match
                        break;
                    }

                    if (!bHasMatch)
                    {
                        bool bFillMatchesNeighbor = pBoardAnalyzer.CalcFillMatchesNeighbor(crTarget, pAltPiece.m_pPuzzlePiece, pSimpleBoard, true);

                        if (bFillMatchesNeighbor && pNextPiece == null)
                        {
                            pNextPiece = pAltPiece;
                        }
                    }
                }
            }

            // Try all the pieces in the set
            if (n2 >= psd.normalizedSet.Count)
            {
                break;
            }

            int nIndex = ms_shuffledPieceIndexes[n2];
            pAltPiece = psd.normalizedSet[nIndex].Key;
            n2++;
        }

        // The first piece that keeps a potential match wins, then one that matches a neighbour,
        // then the first that avoids a fill match, then psd.next.
        PiecePrefabInfo pChosenPiece = pBestPiece ?? pNextPiece ?? pNonMatchPiece;

        if (pChosenPiece == null)
        {
            pChosenPiece = psd.next;
        }

        return pChosenPiece;
    }

    public bool IsBuildingPotentialMoves()
    {
        return m_bBuildingPotentialMoves;
    }

    /// <summary>
    /// Incrementally build up a list of all of the possible matches. Can be called frequently without huge performance impact.
    /// </summary>
    public IEnumerator MatchThree_crBuildPotentialMoves(int nSpotsPerFrame = 100)
    {
        // It's already in progress!
        if (m_bBuildingPotentialMoves)
        {
            // A second call while a build runs returns at once; it neither restarts nor waits for
            // the first build.
            yield break;
        }

        m_bBuildingPotentialMoves = true;

        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();

        // The snapshot is taken once, at the start, so the build does not see pieces that change
        // while it runs.
        CBoardAnalyzer.CSimpleBoard pSimpleBoard = pBoardAnalyzer.CreateSimpleBoard();

        // Reset result list & prepare for iteration
        pBoardAnalyzer.ClearPotentialMatches();

        while (!pBoardAnalyzer.ArePotentialMatchesReady())
        {
            // nSpotsPerFrame is the batch size per frame; a larger value finishes in fewer frames
            // but costs more per frame.
            pBoardAnalyzer.BuildPotentialMatches(nSpotsPerFrame, pSimpleBoard, false, true);
            yield return null;
        }

        m_bBuildingPotentialMoves = false;
    }

    /// <summary>
    /// Assumptions are:
    /// - There are no matches on the board at the time that we test hit spot.
    /// - One piece has moved into a spot from the playfield (or arrived in one)
    /// Starting at the target spot, flood fill outward to 
    /// find contiguous contours. A seed exists when a spot matches the color of 
    /// the spot to the right but not the oneLEFT and SAME is true OR the spot 
    /// matches the color of the spot on LEFT but NOT the one RIGHT and SAME is true 
    /// OR the color of the spot above it but not BELOW and SAME is true OR the color 
    /// of the spot below it but not ABOVE and SAME is true.

    /// Seeds fork at turns in the search path.
    /// A seed terminates when spot left & right are off the board AND col equal to
    /// 3 OR spot above and below are off the board and row equal to 3.
    /// </summary>
    void MatchThree_TryHitSpots(CSwapInfo pSwapInfo, int nNumMatches = -1)
    {
        double blockDestroyTime = puzzleLevelData.PuzzleLevelGameRes.m_DestroyBlockSettings.m_TimeBetweenBlocks;

        bool bUserMove = (pSwapInfo != null) ? true : false;

        if (bUserMove)
        {
            blockDestroyTime = puzzleLevelData.PuzzleLevelGameRes.m_DestroyBlockSettings.m_TimeBetweenUserBlocks;
        }

        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();

        // The shared simple board is refilled from the live board on every call, so no result
        // carries over from an earlier snapshot.
        CBoardAnalyzer.CSimpleBoard pSimpleBoard = m_pSimpleBoard;
        pSimpleBoard.Fill(this);


        m_pTryHitSpotsMatchBlocks.Clear();
        List<CBoardAnalyzer.CMatchBlock> matchBlocks = m_pTryHitSpotsMatchBlocks;
        pBoardAnalyzer.CalcMatches(matchBlocks, pSimpleBoard, true);

        int nNumMatchesChecked = 0;

        // If the board doesn't have any matches then this will be false
        m_bMatchesDestected = matchBlocks.Count > 0;

        foreach (CBoardAnalyzer.CMatchBlock pMatchBlock in matchBlocks)
        {
            // do not destroy blocks if they are still moving
            bool bPieceMoving = MatchThree_ArePiecesInMatchMoving(pMatchBlock);

            if (bPieceMoving)
            {
                continue;
            }

            if (MatchThree_AreSpecialPiecesInMatchActive(pMatchBlock))
            {
                continue;
            }

            // A negative nNumMatches means no limit. Moving blocks and blocks with active special
            // pieces are skipped before this count, so they never use up the allowance.
            if (nNumMatches >= 0 && nNumMatchesChecked >= nNumMatches)
            {
                break;
            }

            nNumMatchesChecked++;

            // Blocks are spaced by blockDestroyTime. With the last destroy at 2.0 and a spacing of
            // 0.15, the next block may start only once puzzleTime reaches 2.15. The time is
            // stamped below, so a second block in the same call normally fails this check, and
            // blocks start one per call over successive calls.
            double fNextAllowedTimeToDestroyBlock = (double)m_fLastBlockDestroyTime + blockDestroyTime;

            if (fNextAllowedTimeToDestroyBlock > puzzleTime)
            {
                break;
            }

            m_fLastBlockDestroyTime = puzzleTime;

            StartCoroutine(MatchThree_crDestroyBlock(pMatchBlock, pSwapInfo));
        }
    }

    IEnumerator MatchThree_crDestroyBlock(CBoardAnalyzer.CMatchBlock pBlock, CSwapInfo pSwapInfo)
    {
        List<BoardSpot> matchSpots = pBlock.ToList(this);

        foreach (BoardSpot bs in matchSpots)
        {
            if (bs.puzzlePiece)
            {
                // Selection is turned off first, so these pieces cannot be picked while the block
                // is being destroyed.
                bs.puzzlePiece.DisableSelection(true);    // AI can't interact with this piece anymore
            }
        }

        if (sfxCategory != null)
        {
            if (pSwapInfo != null)
            {
                sfxCategory.PlayMatch();
            }
            else
            {
                sfxCategory.PlayCollect();
            }
        }

        int  nNumMatchPieces  = 0;
        bool bIsMatch5Plus    = false;
        PuzzlePiece ppCenter  = null;

        // The counter rises before the try and falls in its finally. So
        // MatchThree_crWaitForBlocksToDestroy is released when this body finishes or throws.
        m_nNumBlocksBeingDestroyed++;

        try
        {
            // A match is a normal hit; the player's swap makes it a user hit
            HitInfo hitInfo = new HitInfo(0, 0f, false, false, false, pSwapInfo != null);
            CRPair crMatchCenter = MatchThree_GetBoardAnalyzer().ChooseMatchCenter(pSwapInfo, pBlock);
            AddNormanLightHalfLitSpot(GetBoardSpot(crMatchCenter), hitInfo);

            nNumMatchPieces = matchSpots.Count;

            // Fallback for when no match spot sits on the chosen center or that spot is empty.
            // Indexing 0 needs matchSpots to hold at least one spot.
            ppCenter = matchSpots[0].puzzlePiece; // probably will be overwritten

            int nCenterRow = crMatchCenter.row;
            int nCenterCol = crMatchCenter.col;

            for (int n = 0; n < nNumMatchPieces; n++)
            {
                if (matchSpots[n].coordinates.row == nCenterRow && matchSpots[n].coordinates.col == nCenterCol && matchSpots[n].puzzlePiece)
                {
                    ppCenter = matchSpots[n].puzzlePiece;
                    break;
                }
            }

            //------------------------------------
            // BEGIN Special Piece Reward Handling
            //------------------------------------
            PuzzlePiece ppPrefab    = null;
            GameObject  spPrefab    = null;
            
            CommonLevelSetRes.ePrefabTypes ePrefabType = CommonLevelSetRes.ePrefabTypes.Invalid;

            // Match types not listed here, such as Match_L, get no special piece, and their pieces
            // are only hit.
            switch (pBlock.m_eMatchType)
            {
                case EMatchType.Match_P_Long:
                case EMatchType.Match_4_Row:
                case EMatchType.Match_4_Col:
                case EMatchType.Match_Q_Long_H:
                case EMatchType.Match_Q_Long_V:
                case EMatchType.Match_T:
                case EMatchType.Match_Wedge:
                case EMatchType.Match_Square:
                case EMatchType.Match_Q:
                    {
                        PuzzlePiece pp = GetPowerupPrefab(pBlock.m_eMatchType, pBlock.m_ePieceType, out ePrefabType);

                        if (pp != null)
                        {
                            ppPrefab = pp;
                            spPrefab = GetPowerupMod(pBlock.m_eMatchType);
                        }
                       
                        break;
                    }
                case EMatchType.Match_5:
                    {
                        bIsMatch5Plus = true;
                        PuzzlePiece pp = GetPowerupPrefab(pBlock.m_eMatchType, pBlock.m_ePieceType, out ePrefabType);

                        if (pp != null)
                        {
                            ppPrefab = pp;
                            spPrefab = GetPowerupMod(pBlock.m_eMatchType);
                        }
                        break;
                    }
                case EMatchType.Match_5_Plus:
                    {
                        bIsMatch5Plus = true;
                        PuzzlePiece pp = GetPowerupPrefab(pBlock.m_eMatchType, pBlock.m_ePieceType, out ePrefabType);

                        if (pp != null)
                        {
                            ppPrefab = pp;
                            spPrefab = GetPowerupMod(pBlock.m_eMatchType);
                        }
                        break;
                    }
            }

            // Score the match while its pieces are on the board (the hits below remove them)
            if (!bIsMatch5Plus)
            {
                // Match 5 and Match 5 Plus get no score pop here.
                MatchThree_ScorePopForSpots(matchSpots, ppCenter.boardSpot.coordinates);
            }

            // We will later set the one that we chose to permanently be the on-spot piece to become the SpecialPiece
            //
            if (ppPrefab)
            {
                // The center spot is taken out so the hits skip it; it becomes the special piece
                // instead.
                matchSpots.Remove(ppCenter.boardSpot);
            }


            //------------------------------------
            // END Special Piece Reward Handling
            //------------------------------------


            if (ppPrefab)
            {
                // Merge the rest of the pieces into the selected piece
                //  Raise an event indicating the type of powerup accumulated
                yield return StartCoroutine(this.MatchThree_crMergePiecesToSpecialPiece(hitInfo, pBlock, ppPrefab, spPrefab, ePrefabType, ppCenter.coordinates, matchSpots));
            }
            else
            {
                // Hit all the pieces in the list
                ScoreZone.MatchDetected(matchSpots, pSwapInfo != null);
                HitBoardSpots(matchSpots, hitInfo);
            }

            MatchThree_CreateBorder(matchSpots, pBlock);

            // Expected time elapsed.
            float fNumberOfSecondsUntilBorderShouldFadeOut = 0.8f;

            // We don't need them anymore, kill them.
            float fTimeStart = Time.time;
            // This coroutine, and with it the destroy counter, stays held for 0.8 seconds after
            // the border is made. So waiters on MatchThree_crWaitForBlocksToDestroy also wait for
            // the border.
            while ((Time.time - fTimeStart) < fNumberOfSecondsUntilBorderShouldFadeOut)
            {
                yield return null;
            }
        }
        finally
        {
            m_nNumBlocksBeingDestroyed--;
        }

        yield break;
    }

    /// <summary>
    /// During purging or matching -- indicate to the user the matches that just occurred.
    /// </summary>
    public void AddNormanLightHalfLitSpot(BoardSpot boardSpot, HitInfo hitInfo)
    {
        // Spots are queued here and applied only in UpdateNormanLightHalfLitSpots.
        NormanLightSpotHit lightSpotHit = new NormanLightSpotHit() { m_BoardSpot = boardSpot, m_HitInfo = hitInfo };
        m_HalfLitSpots.Add(lightSpotHit);
    }

    private void UpdateNormanLightHalfLitSpots()
    {
        for (int i = 0; i < m_HalfLitSpots.Count; i++)
        {
            NormanLightSpotHit lightSpotHit = m_HalfLitSpots[i];
            lightSpotHit.m_BoardSpot.SetNormanLightState(m_HalfLitSpots[i].m_HitInfo);
        }

        // Each queued spot is applied once and then the list is emptied, so a spot added again
        // later is applied again.
        m_HalfLitSpots.Clear();
    }

    private void MatchThree_CreateBorder(List<BoardSpot> pSpots, CBoardAnalyzer.CMatchBlock pBlock)
    {
        GameObject go = m_pMatchBorders.Get().gameObject;
        go.transform.parent = this.transform;

        if (go)
        {
            // just go through the list until we find a valid spot with a piece in it
            // so that we can get the border color from that object
            Color clrBorder = Color.white;

            // The border colour comes from the first spot that still holds a piece, or white when
            // none does.
            foreach (BoardSpot spot in pSpots)
            {
                if (spot.puzzlePiece)
                {
                    clrBorder = spot.puzzlePiece.m_BorderColor;
                    break;
                }
            }

            // setup the match border
            PuzzleMatchBorder borderComp = go.GetComponent<PuzzleMatchBorder>();
            borderComp.Setup(this, pBlock, clrBorder);
        }
    }


    /// <summary>
    /// Given a block, check to see if it is currently being animated somewhere
    /// </summary>
    private bool MatchThree_ArePiecesInMatchMoving(CBoardAnalyzer.CMatchBlock pBlock)
    {
        List<BoardSpot> matchPieces = pBlock.ToList(this);

        foreach (BoardSpot spot in matchPieces)
        {
            // Empty spots never count as moving.
            if (spot.puzzlePiece && spot.puzzlePiece.IsMoving)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Given a block, check to see if any of its special pieces is currently playing (or set off, to play after the hits)
    /// </summary>
    private bool MatchThree_AreSpecialPiecesInMatchActive(CBoardAnalyzer.CMatchBlock pBlock)
    {
        List<BoardSpot> matchPieces = pBlock.ToList(this);

        foreach (BoardSpot spot in matchPieces)
        {
            if (spot.puzzlePiece && ((spot.puzzlePiece.specialPiece && spot.puzzlePiece.specialPiece.isPlaying) || (spot.puzzlePiece.specialPieceLogicMod && spot.puzzlePiece.specialPieceLogicMod.triggered)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Coroutine to wait for pieces to be no longer in motion
    /// </summary>
    private IEnumerator MatchThree_crWaitForPiecesToAnimateTo(List<BoardSpot> boardSpots)
    {
        bool bWaitForMovement = true;

        //---------------------
        // Start Wait Section
        //---------------------

        while (bWaitForMovement)
        {
            bWaitForMovement = false;

            foreach (BoardSpot bs in boardSpots)
            {
                if (bs.puzzlePiece)
                {
                    bWaitForMovement |= bs.puzzlePiece.IsAnimatingTo;
                }
            }

            // The check runs before each yield. So this always takes at least one frame and ends
            // one frame after nothing is animating. Spots without a piece do not hold it.
            yield return null;
        }

        //---------------------
        // Stop Wait Section
        //---------------------

        yield break;
    }


    /// <summary>
    /// Given a list of puzzle piece's -- wait until they are free to move.
    /// </summary>
    private IEnumerator MatchThree_crWaitForPiecesToAnimateTo(List<PuzzlePiece> pPuzzlePiece)
    {
        bool bWaitForMovement = true;

        //---------------------
        // Start Wait Section
        //---------------------

        while (bWaitForMovement)
        {
            bWaitForMovement = false;

            foreach (PuzzlePiece pp in pPuzzlePiece)
            {
                // Null entries do not hold the wait.
                if (pp != null)
                {
                    bWaitForMovement |= pp.IsAnimatingTo;
                }
            }

            yield return null;
        }

        //---------------------
        // Stop Wait Section
        //---------------------

        yield break;
    }

    private IEnumerator MatchThree_crWaitForBlocksToDestroy()
    {
        //---------------------
        // Start Wait Section
        //---------------------

        while (m_nNumBlocksBeingDestroyed != 0)
        {
            // Holds while any block destroy runs, including each one's border hold.
            yield return null;
        }

        //---------------------
        // Stop Wait Section
        //---------------------
        yield break;
    }

    /// <summary>
    /// For all the matched pieces -- mark them moving towards a point where they will collapse and become the special piece
    /// </summary>
    private IEnumerator MatchThree_crMergePiecesToSpecialPiece(HitInfo hitInfo, CBoardAnalyzer.CMatchBlock pBlock, PuzzlePiece ppPrefab, GameObject spPrefab, CommonLevelSetRes.ePrefabTypes ePrefabType, CRPair crMatchCenter, List<BoardSpot> pSpots)
    {
        Vector3 vAnimatePiecesDestination = Vector3.zero;
        float fAnimatePiecesTime          = puzzleLevelData.PuzzleLevelGameRes.m_DestroyBlockSettings.m_MergePiecesTime;

        BoardSpot bsTarget    = GetBoardSpot(crMatchCenter);
        vAnimatePiecesDestination   = bsTarget.localPosition;

        ZEventSystem.Raise(new CreateSpecialPieceEvent(pBlock.m_eMatchType));

        // iterate through the list again and kill all of them into the port on the board
        foreach (BoardSpot bs in pSpots)
        {
            // Use animation time to see if we should merge piece, otherwise it will merge when animation starts, which causes a visual flicker of piece bouncing
            bool shouldMergePiece = fAnimatePiecesTime > 0 && bs.moveable && bs.puzzlePiece && !bs.puzzlePiece.IsSpecialPiece && (bs.puzzlePiece.m_DieMode == PuzzlePiece.eDieModes.normal) && !bs.puzzlePiece.IgnoresMerging;
            // Pieces switch to merge die mode before the hits below, so HitBoardSpots sends them
            // to the target. These keep their normal death: a zero merge time, special pieces,
            // non-moveable spots, non-normal die modes and IgnoresMerging pieces.
            if (shouldMergePiece)
            {
                bs.puzzlePiece.m_DieMode        = PuzzlePiece.eDieModes.mergeToSpecialPiece;
                bs.puzzlePiece.mergeOnDiePosition   = vAnimatePiecesDestination;
            }
        }

        // Really yucky but I need to do a second iteration through the block & hit all the pieces that are NOT marked for 1x merge mode.
        HitBoardSpots(pSpots, hitInfo);
        MatchThree_CreateBorder(pSpots, pBlock);

        // The new piece would replace a bomb already on the target. So the target moves to the
        // nearest other spot without a bomb, or stays put if there is none.
        if (bsTarget.puzzlePiece != null && bsTarget.puzzlePiece.specialPieceLogicType == PuzzlePieceMod.eTypes.Bomb)
        {
            BoardSpot pBestNewBoardSpot = FindBestAdjustedBoardSpotForAreaClearMerge(bsTarget, ePrefabType, pSpots);
            if (pBestNewBoardSpot != null)
            {
                bsTarget = pBestNewBoardSpot;
            }
        }

        PuzzlePiece ppNew = ReplacePiece(bsTarget, ppPrefab);
        ppNew.AttachSpecialPiece(spPrefab);
        ppNew.merged = true;    // Don't let it move until it's done initializing
        
        // Removing the target keeps the new piece's own spot out of the score-zone check below.
        pSpots.Remove(bsTarget);
        SpecialPiece pNewSpecialPiece = ppNew.specialPiece;

        if (pNewSpecialPiece != null)
        {
            pNewSpecialPiece.StartJustMergedTriggerCooldown();
        }

        // Set up the normal color piece type if needed
        bool bSetMatchingPieceType = true;
        switch (ePrefabType)
        {
            // A color bomb keeps no matching type; every other special takes the block's piece
            // type.
            case CommonLevelSetRes.ePrefabTypes.ColorBomb:
                bSetMatchingPieceType = false;
                break;
            default:
                break;
        }

        if (bSetMatchingPieceType)
        {
            ppNew.ChangeMatchingType(pBlock.m_ePieceType);
        }

        PieceAITargeter pAITargeter = ppNew.gameObject.GetComponent<PieceAITargeter>();

        switch (pBlock.m_eMatchType)
        {
            case EMatchType.Match_Q:
                {
                    // Match_Q gets one extra spawn, and only when the new piece carries a
                    // PieceAITargeter.
                    if (pAITargeter != null)
                    {
                        SpawnAdditionalSweetPea(ppNew, 1);
                    }
                }
                break;
        }

        SpawnSweetPeasForScoreZones(ppNew, pBlock.m_eMatchType, pSpots);

        ZEventSystem.Raise(new ComboCreatedEvent(ppNew.specialPieceLogicMod.m_Type));

        yield break;
    }

    /// <summary>
    /// Look for a score zone in the matched list - if there is one then discourage setting up 
    /// a collection with the AI
    /// </summary>
    private void SpawnSweetPeasForScoreZones(PuzzlePiece ppTarget, EMatchType type, List<BoardSpot> pSpots)
    {
        // If any remaining spot of the match lies in a score zone, nothing is spawned.
        foreach (BoardSpot boardSpot in pSpots)
        {
            ScoreZone.Mode zoneType = ScoreZone.IsInAnyZone(boardSpot.coordinates);
            if (zoneType != ScoreZone.Mode.None)
                return;
        }

        // Counts come from m_PositiveScoreZoneValues; match types not listed spawn none.
        switch (type)
        {
            case EMatchType.Match_4_Row:
            case EMatchType.Match_4_Col:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.Match4);
                }
                break;
            case EMatchType.Match_T:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.MatchT);
                }
                break;
            case EMatchType.Match_L:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.MatchL);
                }
                break;
            case EMatchType.Match_Square:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.MatchSquare);
                }
                break;
            case EMatchType.Match_Wedge:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.MatchWedge);
                }
                break;
            case EMatchType.Match_Q:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.MatchQ);
                }
                break;
            case EMatchType.Match_5:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.Match5);
                }
                break;
            case EMatchType.Match_5_Plus:
                {
                    SpawnAdditionalSweetPea(ppTarget, puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues.Match5Plus);
                }
                break;
        }
    }

    private void SpawnAdditionalSweetPea(PuzzlePiece ppNew, int numToSpawn)
    {
        // A count of zero or less spawns nothing.
        for (int i = 0; i < numToSpawn; i++)
        {
            PuzzlePiece.eMatchingPieceType ePieceType = ppNew.m_MatchingPieceType;

            if (ePieceType == PuzzlePiece.eMatchingPieceType.none)
            {
                // Random.Range with int arguments excludes the upper bound. So a piece with no
                // matching type gets a value from 0 to 3.
                ePieceType = (PuzzlePiece.eMatchingPieceType)UnityEngine.Random.Range(0, 4);
            }

            CommonLevelSetRes.ePrefabTypes ePrefabType = CommonLevelSetRes.ePrefabTypes.Invalid;
            // Extra spawns always use the Match_Square prefab and its mod, whatever match made
            // ppNew.
            EMatchType eMatchType = EMatchType.Match_Square;

            PuzzlePiece pNewPiecePrefab = @get.GetPowerupPrefab(eMatchType, ePieceType, out ePrefabType);
            if (pNewPiecePrefab != null)
            {
                // Create the actual special piece - special pieces are instantiated so that they are easily disposable
                PuzzlePiece     pNewPieceInstance   = @get.MakePieceOffBoard(pNewPiecePrefab.prefab, ppNew.coordinates);
                pNewPieceInstance.AssignPrefab(pNewPiecePrefab.prefab);

                PieceAITargeter pAITargeter         = pNewPieceInstance.gameObject.GetComponent<PieceAITargeter>();
                pAITargeter.SetupForPieceType(ePieceType);

                GameObject      pNewSpecialPieceMod = GetPowerupMod(eMatchType);
                pNewPieceInstance.AttachSpecialPiece(pNewSpecialPieceMod);

                SpecialPiece    pNewSpecialPiece    = pNewPieceInstance.GetComponentInChildren<SpecialPiece>();
                // The spawned piece is made off the board at ppNew's coordinates and hit straight
                // away.
                pNewSpecialPiece.Hit(pNewPieceInstance.specialPieceLogicMod, @get, false, false, 0);
            }
            else
            {
                Log.Warning("SpawnAdditionalSweetPea", "pNewPiecePrefab evaluated as NULL");
            }
        }
    }

    /// <summary>
    /// Determines the "best" piece to make into the special piece after a clear & merge
    /// Currently it favors the adjacent pieces
    /// </summary>
    private BoardSpot FindBestAdjustedBoardSpotForAreaClearMerge(BoardSpot pOriginalBoardSpot, CommonLevelSetRes.ePrefabTypes ePrefabType, List<BoardSpot> pAllMergeSpots)
    {
        int nBestSpotCol = 0;
        int nBestSpotRow = 0;
        BoardSpot pBestSpot = null;

        // Find the piece closest to the originally chosen piece
        foreach (BoardSpot pSpot in pAllMergeSpots)
        {
            if (pSpot == pOriginalBoardSpot)
            {
                continue;
            }
            // Never have another bomb
            if (pSpot.puzzlePiece != null && pSpot.puzzlePiece.specialPieceLogicType == PuzzlePieceMod.eTypes.Bomb)
            {
                continue;
            }

            // A candidate replaces the current best only when its row distance is no greater than
            // the best's and its column distance is strictly smaller. The first eligible spot is
            // always taken. With the best at row distance 1 and column distance 2, a spot at 0 and
            // 1 replaces it, but a spot at 0 and 2 does not.
            int nDistCol = Mathf.Abs(pSpot.coordinates.row - pOriginalBoardSpot.coordinates.row);
            if (nDistCol <= nBestSpotRow || pBestSpot == null)
            {
                int nDistRow = Mathf.Abs(pSpot.coordinates.col - pOriginalBoardSpot.coordinates.col);
                if (nDistRow < nBestSpotCol || pBestSpot == null)
                {
                    pBestSpot = pSpot;
                    nBestSpotCol = nDistRow;
                    nBestSpotRow = nDistCol;
                }
            }
        }

        // Null when every other spot holds a bomb or the list holds only the original spot.
        return pBestSpot;
    }

    private void MatchThree_ScorePopForSpots(List<BoardSpot> pSpots, CRPair crMatchCenter)
    {
        // Loop anything in the list and accumulate by size
        int nMatchRewardByPickingPieces = 0;
        nMatchRewardByPickingPieces += puzzleLevelData.PuzzleLevelGameRes.m_MatchSizeRewards.GetScoreFromPieceList(pSpots);

        // Now add in all the extra loot for the cascade level
        int nCascadeBonus = m_nNumCascadeMatches * puzzleLevelData.PuzzleLevelGameRes.m_CascadeSettings.m_BonusPerCascadeLevel;
        nMatchRewardByPickingPieces += nCascadeBonus;

        // Tell the Progress event to display the Banner artifacts
        progressEvent.AdjustScore(nMatchRewardByPickingPieces);

        if (moveCompleteEvent != null)
        {
            moveCompleteEvent.AddScore(nMatchRewardByPickingPieces);
        }

        BoardSpot bsCenter         = GetBoardSpot(crMatchCenter);
        PuzzlePiece ppCenter        = bsCenter.puzzlePiece;

        // The score is always added; the pop is shown only when the center spot still holds a
        // piece.
        if (ppCenter != null)
        {
            PlayScorePop(ppCenter, nMatchRewardByPickingPieces);
        }
    }

    private int MatchThree_CalcScoreForPiece(PuzzlePiece pp)
    {
        int nScore = pp.score;

        return nScore;
    }


    #region Power Up Handling

    public PuzzlePiece GetPowerupPrefab(EMatchType eMatchType, PuzzlePiece.eMatchingPieceType ePieceType, out CommonLevelSetRes.ePrefabTypes ePrefabType)
    {
        // Types above 5 have no slot in the layout below.
        if ((int)ePieceType > 5)
        {
            ePrefabType = CommonLevelSetRes.ePrefabTypes.Invalid;
            return null;
        }

        int nCounter = -1;
        int nBasePieceCounter = 24;
        //          = 24 -- reg
        //          = 48 -- 5 in a row
        //          = 66 -- 5 in a row + stripe (or bomb)
        int n5Piece = 48;
        switch (eMatchType)
        {
            case EMatchType.Match_5_Plus:
                {
                    int n5Piece_PWR = 66;

                    // Match 5 Plus has one slot per piece type: 66 to 71 for types 0 to 5.
                    nCounter = n5Piece_PWR + (int)ePieceType;
                }
                break;
            case EMatchType.Match_5:
                {
                    // Match 5 uses slot 48 for every piece type.
                    nCounter = n5Piece;
                }
                break;
            case EMatchType.Match_4_Col:
            case EMatchType.Match_Q_Long_V:
                {
                    // The layout is 24, plus four slots per piece type, plus a variant from 0 to
                    // 3. Type 2 with Match_4_Row gives 24 + 8 + 1 = 33. Types 0 to 5 span 24 to
                    // 47.
                    nCounter = nBasePieceCounter + ((int)ePieceType * 4) + (int)0;
                }
                break;
            case EMatchType.Match_4_Row:
            case EMatchType.Match_Q_Long_H:

                {
                    nCounter = nBasePieceCounter + ((int)ePieceType * 4) + (int)1;
                }
                break;
            case EMatchType.Match_T:
            case EMatchType.Match_Wedge:
                {
                    nCounter = nBasePieceCounter + ((int)ePieceType * 4) + (int)2;
                }
                break;
            case EMatchType.Match_Square:
            case EMatchType.Match_Q:
            case EMatchType.Match_U:
                {
                    nCounter = nBasePieceCounter + ((int)ePieceType * 4) + (int)3;
                }
                break;
            // Other match types, including Match_P_Long and Match_L, get no prefab.
            default:
                break;
        }

        if (nCounter < 0)
        {
            ePrefabType = CommonLevelSetRes.ePrefabTypes.Invalid;
            return null;
        }

        ePrefabType = (CommonLevelSetRes.ePrefabTypes)nCounter;

        // A level set without this special piece's prefab makes no special piece
        GameObject pPrefab = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().levelSetPrefabs.getPrefab(ePrefabType);
        PuzzlePiece pRet = (pPrefab != null) ? pPrefab.GetComponent<PuzzlePiece>() : null;
        return pRet;
    }

    public GameObject GetPowerupMod(EMatchType eMatchType)
    {
        int nCounter = -1;
        switch (eMatchType)
        {
            case EMatchType.Match_5_Plus:
                {
                    nCounter = (int)CommonLevelSetRes.eComboPrefabTypes.ColorChanger;
                }
                break;
            case EMatchType.Match_5:
                {
                    nCounter = (int)CommonLevelSetRes.eComboPrefabTypes.ColorBomb;
                }
                break;
            // Four in a column gives RowClear; four in a row gives ColumnClear.
            case EMatchType.Match_4_Col:
            case EMatchType.Match_Q_Long_V:
                {
                    nCounter = (int)CommonLevelSetRes.eComboPrefabTypes.RowClear;
                }
                break;
            case EMatchType.Match_4_Row:
            case EMatchType.Match_Q_Long_H:
                {
                    nCounter = (int)CommonLevelSetRes.eComboPrefabTypes.ColumnClear;
                }
                break;
            case EMatchType.Match_T:
            case EMatchType.Match_Wedge:
                {
                    nCounter = (int)CommonLevelSetRes.eComboPrefabTypes.Bomb;
                }
                break;
            case EMatchType.Match_Square:
            case EMatchType.Match_Q:
                {
                    nCounter = (int)CommonLevelSetRes.eComboPrefabTypes.PieceAITargeter;
                }
                break;
            // Match_U and any type not listed get no mod.
            default:
                break;
        }

        if (nCounter < 0)
        {
            return null;
        }

        var pRet = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().levelSetPrefabs.getComboPrefab((CommonLevelSetRes.eComboPrefabTypes)nCounter);
        return pRet as GameObject;
    }

    #endregion

    /// <summary>
    /// Determines if any moves are eligible for being shuffled.
    /// </summary>
    private bool MatchThree_PieceCanShuffle(PuzzlePiece pp)
    {
        // Only plain matching pieces on moveable spots join the shuffle; they must not be special,
        // scroll clipped, clocks or climbers.
        bool bCanShuffle = pp.boardSpot.moveable && pp.IsMatchingType && !pp.IsSpecialPiece && !pp.isScrollClipped && !pp.IsClock() && !pp.IsClimber();

        return bCanShuffle;
    }

    private bool MatchThree_NeedsShuffle()
    {
        // No shuffle while an FTUE is active.
        if (activeFTUE)
        {
            return false;
        }

        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();

        // No shuffle is requested until a full potential-match pass has finished. So a half-built
        // list with no entries yet never triggers one.
        if (pBoardAnalyzer.ArePotentialMatchesReady())
        {
            // If there are no potential matches and the board is ready for calculating matches that means a shuffle is needed.

            List<CBoardAnalyzer.CPotentialMatch> pPotentialMatches = pBoardAnalyzer.GetPotentialMatches();

            bool bReadyToShuffle = pPotentialMatches.Count <= 0;

            return bReadyToShuffle;
        }

        return false;
    }

    // Shuffles spots on the board that have the same matching piece type.  Spots with piece types: P1 - P4, unless 
    // overriden have the same type.
    private IEnumerator MatchThree_crShuffle()
    {
        bool    bReshufflePieces;
        int     nShuffleCounter = 0;
        bool    bTeleportAwayCorruptedSpots = false;
        const int MAX_NUMBER_OF_SHUFFLE_ATTEMPTS = 200;
        const int MAX_NUM_TELEPORT_ATTEMPTS = 10;

        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();

        pBoardAnalyzer.ClearPotentialMatches();

        EventResolution pEventResolution = new EventResolution(EventResolution.EventType.Shuffling);
        ZEventSystem.Raise(new EventResolutionEvent(pEventResolution));

        string sAnimationNameShuffle = "Shuffle";
        string sAnimationNameCorrupted = "CorruptionTeleport";
        string sAnimationNameRemoveCorruption = "CorruptionCleared";

        SpawnTimeLord.Task ttCorrupted = new SpawnTimeLord.Task(preTask: () =>
        {
            foreach (BoardSpot boardSpot in allBoardSpotsList)
            {
                PuzzlePiece pp = boardSpot.puzzlePiece;

                if (pp && pp.IsCorrupted && pp.animator != null)
                {
                    // Set here and cleared in ttRemoveCorruption's post task. The wait at the end
                    // of this coroutine holds until it is clear.
                    pp.IsMovingAniShuffle = true;
                    pp.animator.Rebind();   // for some reason Unity (our ver) doesn't always refresh the bindings on the first time around, so flush it just in case.
                    pp.animator.Update(0);
                    pp.animator.Play(sAnimationNameCorrupted);
                }
            }
        }, 0.2666666f, onTask: s => bTeleportAwayCorruptedSpots = true);

        SpawnTimeLord.Task ttRemoveCorruption = new SpawnTimeLord.Task(postTask: () =>
        {
            foreach (BoardSpot boardSpot in allBoardSpotsList)
            {
                PuzzlePiece pp = boardSpot.puzzlePiece;
                if (pp)
                {
                    pp.IsMovingAniShuffle = false;
                    pp.SetTransform();
                }
            }
        }, 0.4f, onTask: s =>
        {
            if (boardSpotsCorrupted != null)
            {
                foreach (BoardSpot b in boardSpotsCorrupted)
                {
                    ((BoardSpotCorrupted)b).RemoveCorruption();

                    PuzzlePiece pp = b.puzzlePiece;
                    if (pp != null && pp.animator != null)
                    {
                        pp.animator.Play(sAnimationNameRemoveCorruption);
                    }
                }
            }

            pManager.m_oTilePlacementManager.SliceBoardSpots();
        });

        while (true)
        {
            // The counter rises before each check. Attempts 1 to 200 shuffle once per frame.
            // Attempts 201 to 209 each run the corruption teleport sequence. Attempt 210 gives up
            // and leaves the board as the last shuffle left it.
            nShuffleCounter++;

            // True means the shuffle still needs another pass.
            bReshufflePieces = ShufflePieces(nShuffleCounter);

            // Check if another shuffle is needed
            if (bReshufflePieces)
            {
                // Have we reached maximum shuffling attempts?
                if (nShuffleCounter > MAX_NUMBER_OF_SHUFFLE_ATTEMPTS)
                {
                    // Try teleporting away corrupted pieces
                    if (nShuffleCounter < MAX_NUMBER_OF_SHUFFLE_ATTEMPTS + MAX_NUM_TELEPORT_ATTEMPTS)
                    {
                        yield return null;

                        ttCorrupted.Execute(this);

                        AudioLib pAudioLib = AudioSystem.Instance.audioLib;
                        AudioTaskHandle pHandle = pAudioLib.PlaySFX(m_eShuffleSFXId, 1,0,true);

                        while (ttCorrupted.IsRunning(this))
                        {
                            yield return null;
                        }

                        // The extra 0.45 second pause is taken only when the shuffle sound is
                        // really playing.
                        if (!pAudioLib.IsVirtualized(pHandle))
                        {
                            yield return new WaitForSeconds(0.45f);
                        }

                        ttRemoveCorruption.Execute(this);
                        // continue skips the frame yield at the bottom; the yield at the start of
                        // this branch covers it.
                        continue;
                    }
                    else // shuffling failed to generate matches, just break out
                    {
                        break;
                    }
                }
            }            
            else
            {
                break;
            }

            yield return null;
        }

        yield return AudioSystem.Instance.audioLib.PlaySFXMovie(m_eShuffleSFXId, 2,true);

        yield return null;              // time to make all the pieces turn like a crank.

        // Idle if necessary so that all shuffled pieces are playing their turn/shuffle
        // animations.
        bool bAnimating = true;
        // Always waits at least one frame, then until no piece is still in its shuffle animation.
        while (bAnimating)
        {
            bAnimating = false;
            foreach (BoardSpot boardSpot in allBoardSpotsList)
            {
                PuzzlePiece pp = boardSpot.puzzlePiece;
                if (pp)
                {
                    bAnimating |= pp.IsMovingAniShuffle;
                }
            }

            yield return null;
        }

        pManager.m_oTilePlacementManager.SliceBoardSpots();
    }

    //-------------------
    // MatchThree Members
    //-------------------

    public static Objective.Types MatchingPieceTypeToObjectiveType(PuzzlePiece.eMatchingPieceType eMatchingPieceType)
    {
        switch (eMatchingPieceType)
        {
            case PuzzlePiece.eMatchingPieceType.p1:
                return Objective.Types.MatchingTypeP1;
            case PuzzlePiece.eMatchingPieceType.p2:
                return Objective.Types.MatchingTypeP2;
            case PuzzlePiece.eMatchingPieceType.p3:
                return Objective.Types.MatchingTypeP3;
            case PuzzlePiece.eMatchingPieceType.p4:
                return Objective.Types.MatchingTypeP4;
            case PuzzlePiece.eMatchingPieceType.p5:
                return Objective.Types.MatchingTypeP5;
            case PuzzlePiece.eMatchingPieceType.p6:
                return Objective.Types.MatchingTypeP6;
        }

        // Types other than p1 to p6, such as none, map to None.
        return Objective.Types.None;
    }

    private bool MatchThree_BuildHint()
    {
        HashSet<Objective.Types> pMatchingObjectiveTypeSet = ObjectiveManager.get.GetActiveMatchingPieceObjectiveTypeSet();

        // No new hint is built while one exists; the call then returns false.
        if (hintChain == null)
        {
            CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();

            if (pBoardAnalyzer.ArePotentialMatchesReady())
            {
                List<CBoardAnalyzer.CPotentialMatch> pPotentialMatches = pBoardAnalyzer.GetPotentialMatches();

                if (pPotentialMatches.Count > 0)
                {
                    // The sort reorders the analyzer's own list in place.
                    pPotentialMatches.Sort(delegate(CBoardAnalyzer.CPotentialMatch pMatchOne, CBoardAnalyzer.CPotentialMatch pMatchTwo)
                    {
                        if (pMatchOne.pMatches != null)
                        {
                            int nMatchOneObjectiveIntersect = pMatchOne.pMatches.calcObjectiveMatchIntersections(pMatchingObjectiveTypeSet);

                            // First check whether that match overlaps any objectives - hitting an objective is a better match.
                            if (nMatchOneObjectiveIntersect <= 0) 
                            {
                                // If there are no objectives hit by the swap - see if any swapping will hit a goal zone instead -- those hints
                                // we'll prefer.
                                if (pMatchOne.pMatches.hasScoreZoneIntersections())
                                {
                                    // A match with no objective hits that touches a score zone
                                    // goes first, before the other match is even examined.
                                    return -1;
                                }
                            }

                            if (pMatchTwo.pMatches != null)
                            {
                                int nMatchTwoObjectiveIntersect = pMatchTwo.pMatches.calcObjectiveMatchIntersections(pMatchingObjectiveTypeSet);

                                if (nMatchTwoObjectiveIntersect <= 0)
                                {
                                    if (pMatchTwo.pMatches.hasScoreZoneIntersections())
                                    {
                                        return 1;
                                    }
                                }

                                // Swapping that hit objectives are always preferred to swaps that don't.
                                if (Mathf.Sign(nMatchOneObjectiveIntersect) != Mathf.Sign(nMatchTwoObjectiveIntersect))
                                {
                                    // Reached only when one count is negative, since Mathf.Sign
                                    // returns 1 for zero. Zero against a positive count is settled
                                    // by the comparisons below.
                                    if (nMatchOneObjectiveIntersect > 0)
                                        return -1;

                                    return 1;
                                }

                                if (nMatchOneObjectiveIntersect > nMatchTwoObjectiveIntersect)
                                {
                                    return -1;
                                }

                                if (nMatchOneObjectiveIntersect < nMatchTwoObjectiveIntersect)
                                {
                                    return 1;
                                }

                                // Ties are broken by which of p1 to p4 are set, weighted 1, 2, 4
                                // and 8, with the larger sum first. p1 and p3 give 5 and lose to
                                // p4 alone at 8.
                                int nPSum = 0;
                                int nPSum2 = 0;

                                if (pMatchOne.pMatches.p1 != null)
                                {
                                    nPSum += 1;
                                }
                                if (pMatchOne.pMatches.p2 != null)
                                {
                                    nPSum += 2;
                                }
                                if (pMatchOne.pMatches.p3 != null)
                                {
                                    nPSum += 4;
                                }
                                if (pMatchOne.pMatches.p4 != null)
                                {
                                    nPSum += 8;
                                }

                                if (pMatchTwo.pMatches.p1 != null)
                                {
                                    nPSum2 += 1;
                                }
                                if (pMatchTwo.pMatches.p2 != null)
                                {
                                    nPSum2 += 2;
                                }
                                if (pMatchTwo.pMatches.p3 != null)
                                {
                                    nPSum2 += 4;
                                }
                                if (pMatchTwo.pMatches.p4 != null)
                                {
                                    nPSum2 += 8;
                                }

                                if (nPSum > nPSum2)
                                {
                                    return -1;
                                }

                                if (nPSum < nPSum2)
                                {
                                    return 1;
                                }
                            }
                        }

                        // A null pMatches on either side compares as equal.
                        return 0;
                    });

                    CBoardAnalyzer.CPotentialMatch pPotentialMatch = pPotentialMatches[0];

                    PuzzlePiece ppFrom = GetPiece(pPotentialMatch.m_crFrom);
                    PuzzlePiece ppTo = GetPiece(pPotentialMatch.m_crTo);

                    if (ppFrom != null && ppTo != null)
                    {
                        hintChain = new List<PuzzlePiece>();
                        hintChain.Add(ppFrom);
                        // A swap from a piece onto itself gives a one-piece hint.
                        if (ppFrom != ppTo)
                        {
                            hintChain.Add(ppTo);
                        }

                        return true;
                    }
                }
            }
        }

        return false;
    }

    //=====================
    // Breakable Cleanup
    //=====================
    IEnumerator MatchThree_crRemoveBrokenPieces()
    {
        // Broken pieces are collected before the delay, so pieces that break during it wait for
        // the next call.
        List<PuzzlePiece> brokenPieces = new List<PuzzlePiece>();

        foreach (PuzzlePiece pp in allPieces)
        {
            if (pp == null)
                continue;

            if ((pp.breakable != null) && pp.breakable.broken)
            {
                brokenPieces.Add(pp);
            }
        }

        // Add delay if needed for FX or Sound or other time based component.
        float fDelay = puzzleLevelData.PuzzleLevelGameRes.m_FillSettings.m_BreakableCleanupDelay;
        // There is no wait when nothing is broken or the delay is zero or less.
        if ((brokenPieces.Count > 0) && (fDelay > 0.0f))
        {
            yield return new WaitForSeconds(fDelay);
        }

        // Allow pieces to be destroyed on the following move
        foreach (PuzzlePiece pp in brokenPieces)
        {
            pp.Die(PuzzlePieceDestroyed.types.normal);

            m_bSpotsHit = true;
        }
    }
}

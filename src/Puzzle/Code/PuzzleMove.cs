using leash.core.subsystems;
using leash.game;
using MatchThree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The move and the fill loop: a swap (or a tap, a powerup, the round's start) is finished here. The matches it
/// makes are hit (MatchThree_TryHitSpots), the special pieces they set off go off, the board fills, and the
/// cascades repeat until the board settles; then the next-move operations run and the next move is enabled.
/// A swap that makes no match swaps back and costs no move.
/// </summary>
public partial class Puzzle : leash.core.behaviour.BaseBehaviour
{
	#region Nested Types

	/// <summary>
	/// A spot hit by a match or a special piece, whose Norman light half lights once the hits are done.
	/// </summary>
	public class NormanLightSpotHit
	{
		public BoardSpot m_BoardSpot;
		public HitInfo m_HitInfo;
	}

	/// <summary>
	/// A piece to hit at a later puzzle time (MatchThree_DelayedTriggerPiece).
	/// </summary>
	public class DelayedPieceTrigger
	{
		public double m_triggerTime;
		public PuzzlePiece m_pp;
	}

	public enum PostGameAction
	{
		ReturnToMap
	}

	public delegate bool CanPath(BoardSpot bsFrom, BoardSpot bsTo);

	public delegate int CostToTarget(BoardSpot bsFrom, BoardSpot bsTarget);

	/// <summary>
	/// The match sounds: GameAudioScript plays a destroyed block's sound (and CascadeFeedbackController counts it).
	/// </summary>
	public class SFXCategory
	{
		public void PlayMatch()
		{
			ZEventSystem.Raise(new DestroyBlockEvent());
		}

		public void PlayCollect()
		{
			ZEventSystem.Raise(new DestroyBlockEvent());
		}
	}

	/// <summary>
	/// Lays the pieces out on the tiles of their board spots again after they changed places (a shuffle), and
	/// rebuilds the potential moves of the board as it now stands.
	/// </summary>
	public class TilePlacementManager
	{
		public void SliceBoardSpots()
		{
			Puzzle puzzle = Puzzle.get;
			foreach (PuzzlePiece pp in puzzle.allPieces)
			{
				if (pp != null && !pp.IsDying && !pp.IsMoving && pp.boardSpot != null)
				{
					pp.SetTransform();
					pp.NearestCheck();
				}
			}
			puzzle.StartCoroutine(puzzle.MatchThree_crBuildPotentialMoves());
		}
	}

	#endregion // Nested Types

	private const float kConveyorBeltMoveTime = 0.5f;

	private const float kShuffleMoveTime = 0.5f;

	private const int kMaxFillSteps = 500;

	private const int kMaxHitMatchFrames = 600;

	private SFXCategory sfxCategory = new SFXCategory();

	private TilePlacementManager m_oTilePlacementManager = new TilePlacementManager();

	private string m_eShuffleSFXId = "sfx_shuffle";

	/// <summary>
	/// The puzzle that manages its tiles (see TilePlacementManager).
	/// </summary>
	private Puzzle pManager
	{
		get { return this; }
	}

	private List<BoardSpot> allBoardSpotsList
	{
		get { return board; }
	}

	private List<BoardSpot> boardSpotsCorrupted
	{
		get { return board.FindAll(bs => bs is BoardSpotCorrupted && ((BoardSpotCorrupted)bs).IsCorrupted); }
	}

	/// <summary>
	/// The rows and columns the board shows at once (PuzzleScrollForObjective scrolls a taller board).
	/// </summary>
	public static int VisibleRows
	{
		get { return kMaxVisibleCells; }
	}

	public static int VisibleCols
	{
		get { return kMaxVisibleCells; }
	}

	#region Special Pieces

	public void AddActiveSpecialPiece(SpecialPiece sp)
	{
		m_pActiveSpecialPieceSet.Add(sp);
	}

	public void RemoveActiveSpecialPiece(SpecialPiece sp)
	{
		m_pActiveSpecialPieceSet.Remove(sp);
	}

	/// <summary>
	/// The combo two special pieces make when the player merges them; Invalid when they make none
	/// (a color bomb or changer with a plain piece clears that piece's color; a parakeet carries the other piece).
	/// </summary>
	public static CommonLevelSetRes.eComboPrefabTypes MatchThree_GetComboType(PuzzlePiece ppA, PuzzlePiece ppB)
	{
		PuzzlePieceMod.eTypes eA = ppA.specialPieceLogicType;
		PuzzlePieceMod.eTypes eB = ppB.specialPieceLogicType;

		int nColorBombs = (eA == PuzzlePieceMod.eTypes.ColorBomb ? 1 : 0) + (eB == PuzzlePieceMod.eTypes.ColorBomb ? 1 : 0);
		int nColorChangers = (eA == PuzzlePieceMod.eTypes.ColorChanger ? 1 : 0) + (eB == PuzzlePieceMod.eTypes.ColorChanger ? 1 : 0);
		int nLineClears = (PuzzlePieceMod.IsRowOrColumnClear(eA) ? 1 : 0) + (PuzzlePieceMod.IsRowOrColumnClear(eB) ? 1 : 0);
		int nBombs = (eA == PuzzlePieceMod.eTypes.Bomb ? 1 : 0) + (eB == PuzzlePieceMod.eTypes.Bomb ? 1 : 0);
		int nOthers = (MatchThree_IsComboSpecial(eA) ? 1 : 0) + (MatchThree_IsComboSpecial(eB) ? 1 : 0);

		if (nColorBombs == 2)
		{
			return CommonLevelSetRes.eComboPrefabTypes.DoubleColorBomb;
		}
		if (nColorChangers == 2)
		{
			return CommonLevelSetRes.eComboPrefabTypes.DoubleColorChanger;
		}
		if (nColorBombs == 1 && nColorChangers == 1)
		{
			return CommonLevelSetRes.eComboPrefabTypes.ColorBombPlusColorChanger;
		}
		if (nColorBombs == 1 && nOthers == 1)
		{
			return CommonLevelSetRes.eComboPrefabTypes.ReplaceColorBomb;
		}
		if (nColorChangers == 1 && nOthers == 1)
		{
			return CommonLevelSetRes.eComboPrefabTypes.ReplaceColorChanger;
		}
		if (nBombs == 2)
		{
			return CommonLevelSetRes.eComboPrefabTypes.DoubleBomb;
		}
		if (nLineClears == 2)
		{
			return CommonLevelSetRes.eComboPrefabTypes.RowAndColumnClear;
		}
		if (nLineClears == 1 && nBombs == 1)
		{
			return CommonLevelSetRes.eComboPrefabTypes.TripleRowAndColumnClear;
		}
		return CommonLevelSetRes.eComboPrefabTypes.Invalid;
	}

	// The special pieces a color bomb or changer can take on: line clears, bombs and parakeets.
	private static bool MatchThree_IsComboSpecial(PuzzlePieceMod.eTypes eType)
	{
		return PuzzlePieceMod.IsRowOrColumnClear(eType)
			|| eType == PuzzlePieceMod.eTypes.Bomb
			|| eType == PuzzlePieceMod.eTypes.Square
			|| eType == PuzzlePieceMod.eTypes.RadialAI;
	}

	// What a parakeet becomes when it merges with a piece of eOther's type (invalid: it stays a parakeet).
	private static PuzzlePieceMod.eTypes MatchThree_GetRadialAIMergeType(PuzzlePieceMod.eTypes eOther)
	{
		switch (eOther)
		{
			case PuzzlePieceMod.eTypes.RowClear:
				return PuzzlePieceMod.eTypes.RadialAIWithRowClear;
			case PuzzlePieceMod.eTypes.ColumnClear:
				return PuzzlePieceMod.eTypes.RadialAIWithColumnClear;
			case PuzzlePieceMod.eTypes.Bomb:
				return PuzzlePieceMod.eTypes.RadialAIWithBomb;
			case PuzzlePieceMod.eTypes.RadialAI:
				return PuzzlePieceMod.eTypes.RadialAIMultiple;
		}
		return PuzzlePieceMod.eTypes.invalid;
	}

	/// <summary>
	/// The player swapped two pieces that merge (two special pieces, or a color bomb or changer with a piece):
	/// the merged piece goes off after the move, the other special piece merges into it.
	/// </summary>
	private void MatchThree_MergePieces(PuzzlePiece ppFrom, PuzzlePiece ppTo)
	{
		PuzzlePiece ppKeep = (ppFrom.IsMatchAllPiece && !ppTo.IsMatchAllPiece) ? ppFrom : ppTo;
		PuzzlePiece ppOther = (ppKeep == ppFrom) ? ppTo : ppFrom;

		if (ppOther.specialPieceLogicType == PuzzlePieceMod.eTypes.RadialAI && !ppKeep.IsMatchAllPiece)
		{
			// The parakeet carries the other special piece
			PuzzlePiece ppSwap = ppKeep;
			ppKeep = ppOther;
			ppOther = ppSwap;
		}

		PuzzlePieceMod.eTypes eOtherType = ppOther.specialPieceLogicType;
		PuzzlePiece.eMatchingPieceType eOtherColor = ppOther.m_MatchingPieceType;

		CommonLevelSetRes.eComboPrefabTypes eCombo = MatchThree_GetComboType(ppFrom, ppTo);
		GameObject goCombo = (eCombo != CommonLevelSetRes.eComboPrefabTypes.Invalid)
			? SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().levelSetPrefabs.getComboPrefab(eCombo)
			: null;

		if (goCombo != null)
		{
			// The old mod is destroyed at the frame's end: off the piece now, so that the combo's mod attaches
			Transform tOldMod = ppKeep.specialPieceLogicMod.transform;
			ppKeep.RemoveMod(ppKeep.specialPieceLogicType, true);
			tOldMod.SetParent(null);
			ppKeep.AttachSpecialPiece(goCombo);
		}
		else if (ppKeep.specialPieceLogicType == PuzzlePieceMod.eTypes.RadialAI)
		{
			PuzzlePieceMod.eTypes eCarried = MatchThree_GetRadialAIMergeType(eOtherType);
			if (eCarried != PuzzlePieceMod.eTypes.invalid)
			{
				ppKeep.specialPieceLogicMod.SetType(eCarried);
			}
		}

		ppKeep.SetDestroyedByPieceModAndType(eOtherType, eOtherColor);

		if (ppOther.IsComboPiece)
		{
			ppOther.m_DieMode = PuzzlePiece.eDieModes.mergeToSpecialPiece;
			ppOther.mergeOnDiePosition = ppKeep.transform.localPosition;
			ppOther.Die(PuzzlePieceDestroyed.types.normal);
		}

		ZEventSystem.Raise(new ComboExecutedEvent(ppKeep.specialPieceLogicType));
		TriggerPiece(ppKeep);
	}

	#endregion // Special Pieces

	#region Move

	/// <summary>
	/// Finishes the move in the selection: a swap (swapped back when it makes no match), a tap on a
	/// tap-to-activate piece, or nothing selected (the round's start, a powerup, the timer); then resolves the
	/// board, runs the next-move operations, raises the move's PuzzleMoveCompleteEvent and checks the round.
	/// </summary>
	private IEnumerator MatchThree_crFinishMove(SelectionListEvent pSelection, bool bOffBoardInput)
	{
		m_bFinishingMove = true;
		Guid hMove = HoldInput();
		HintReset();
		EnableHintStart(false);

		m_nNumCascadeMatches = 0;
		isCascading = false;
		SwapInfo = null;
		// A move starts a destruction round of its own: a spot is hit once a round (BoardSpot.HitCheck).
		IncDestructionRound();

		PuzzlePiece ppFirst = pSelection.first;
		PuzzlePiece ppLast = pSelection.last;
		bool bResolve = true;

		if (bOffBoardInput)
		{
			pSelection.Clear();
			bResolve = false;
		}
		else if (ppFirst != null && ppLast != null && ppFirst != ppLast)
		{
			if (pSelection.isValidMove || m_pLastTouchInfo.m_bValidMove)
			{
				yield return StartCoroutine(MatchThree_crSwapMove(ppFirst, ppLast, m_pLastTouchInfo.m_bMergeMove));
				pSelection.CompleteAndClear();
			}
			else
			{
				yield return StartCoroutine(MatchThree_crSwapBack(ppFirst, ppLast));
				pSelection.Clear();
				bResolve = false;
			}
		}
		else if (ppFirst != null)
		{
			if (ppFirst.IsTapToActivate && ppFirst.IsAvailable)
			{
				// A tap action: it goes off, but is not one of the level's moves
				moveCompleteEvent = new PuzzleMoveCompleteEvent(1, false);
				TriggerPiece(ppFirst);
				pSelection.CompleteAndClear();
			}
			else
			{
				pSelection.Clear();
				bResolve = false;
			}
		}

		if (bResolve)
		{
			yield return StartCoroutine(crPostMoveProcessor());
			isCascading = false;

			yield return StartCoroutine(crPreEnableNextMove());
		}

		if (moveCompleteEvent != null)
		{
			ZEventSystem.Raise(moveCompleteEvent);
			moveCompleteEvent = null;
		}

		if (bResolve)
		{
			yield return StartCoroutine(MatchThree_crBuildPotentialMoves());
		}

		SwapInfo = null;
		m_bFinishingMove = false;
		EnableInput(hMove);
		EnableHintStart(true);

		if (!roundOver)
		{
			TryFinishRound(GetRoundResult());
		}
		if (roundOver)
		{
			// Input stays held while the round is over (ResumeRound releases it)
			HoldInput(m_GameHold);
		}
	}

	/// <summary>
	/// A swap that makes a match (or a merge): it is the level's move.
	/// </summary>
	private IEnumerator MatchThree_crSwapMove(PuzzlePiece ppA, PuzzlePiece ppB, bool bMerge)
	{
		SwapInfo = new CSwapInfo(ppA.coordinates, ppB.coordinates);
		moveCompleteEvent = new PuzzleMoveCompleteEvent(2, true);
		m_nFailedInputCount = 0;
		movesEvent.IncMoveCount();
		puzzleLevelData.ResetTimedFillForMove();

		ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.swap, ppA));
		yield return StartCoroutine(MatchThree_crSwapPieces(ppA, ppB));

		if (bMerge && ppA != null && ppB != null && ppA.IsAvailable && ppB.IsAvailable)
		{
			MatchThree_MergePieces(ppA, ppB);
		}
	}

	/// <summary>
	/// A swap that makes no match: the pieces swap and swap back; no move is spent. After m_FailedInputToFTUE
	/// such swaps in a row the failed-input FTUE shows how to make a match.
	/// </summary>
	private IEnumerator MatchThree_crSwapBack(PuzzlePiece ppA, PuzzlePiece ppB)
	{
		m_nFailedInputCount++;

		ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.swap, ppA));
		yield return StartCoroutine(MatchThree_crSwapPieces(ppA, ppB));

		ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.swapReturn, ppA));
		yield return StartCoroutine(MatchThree_crSwapPieces(ppA, ppB));

		if (!activeFTUE && m_FailedInputToFTUE > 0 && m_nFailedInputCount >= m_FailedInputToFTUE
			&& m_FailedInputFTUE != null && m_FailedInputFTUE.Count > 0)
		{
			m_nFailedInputCount = 0;
			StartCoroutine(crFTUE(m_FailedInputFTUE));
		}
	}

	/// <summary>
	/// The two pieces change board spots and move there (the level's swap settings).
	/// </summary>
	private IEnumerator MatchThree_crSwapPieces(PuzzlePiece ppA, PuzzlePiece ppB)
	{
		CRPair crA = ppA.coordinates;
		CRPair crB = ppB.coordinates;
		ppA.SwapTo(crB);
		ppB.SwapTo(crA);

		PuzzleLevelGameRes.SwapSettings swapSettings = puzzleLevelGameRes.m_SwapSettings;
		ppA.SwapToCR(false, swapSettings.m_SwapTime, swapSettings.m_SwapSpins, true, swapSettings.m_SwapScale);
		ppB.SwapToCR(false, swapSettings.m_SwapTime, swapSettings.m_SwapSpins, false, -swapSettings.m_SwapScale);

		while ((ppA != null && ppA.IsMoving) || (ppB != null && ppB.IsMoving))
		{
			yield return null;
		}
	}

	#endregion // Move

	#region Fill Loop

	/// <summary>
	/// Whether the board may make another cascade match (the level's cascade limit, by the cascades so far).
	/// </summary>
	public bool MatchThree_IsCascadeAllowed()
	{
		if (cascadeLimit == null || cascadeLimit.m_LimitPairs == null)
		{
			return true;
		}
		return !cascadeLimit.ShouldPreventMatch(m_nNumCascadeMatches);
	}

	/// <summary>
	/// Runs fill steps until a step hits nothing, fills nothing and the board is still.
	/// </summary>
	private IEnumerator MatchThree_crFillAndWait(PuzzleLevel.ChainBuilder.eTypes eType)
	{
		m_bFillDone = false;
		for (int nStep = 0; ; nStep++)
		{
			yield return StartCoroutine(MatchThree_crRunFillStep(eType));

			if (!m_bSpotsHit && !anyMoving && !anyMovingBS && MatchThree_IsBoardSettled())
			{
				break;
			}

			if (nStep >= kMaxFillSteps)
			{
				s_Log.Warning("MatchThree_crFillAndWait", "The board did not settle after {0} fill steps", nStep);
				break;
			}
		}
		m_bFillDone = true;
	}

	/// <summary>
	/// One step of the fill loop: hit the matches on the board, let the special pieces they set off go off,
	/// then fill the holes and wait for the pieces to land. m_bSpotsHit tells whether the step hit or filled.
	/// </summary>
	private IEnumerator MatchThree_crRunFillStep(PuzzleLevel.ChainBuilder.eTypes eType)
	{
		m_bSpotsHit = false;

		yield return StartCoroutine(MatchThree_crHitMatches());

		yield return StartCoroutine(MatchThree_crProcessPendingPieces());
		yield return StartCoroutine(MatchThree_crProcessDelayedTriggerPieces());
		yield return StartCoroutine(MatchThree_crProcessPostMoveQueue());
		while (m_pActiveSpecialPieceSet.Count > 0 || m_nPuzzlePieceHits > 0)
		{
			yield return null;
		}
		yield return StartCoroutine(crWaitForBoardSpotHits());
		yield return StartCoroutine(MatchThree_crRemoveBrokenPieces());
		UpdateNormanLightHalfLitSpots();

		yield return StartCoroutine(crFill(eType));
		m_bSpotsHit |= anyMoving || anyMovingBS;
		yield return StartCoroutine(MatchThree_crWaitForFill());
		while (anyMoving)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Hits the matches on the board, block by block (MatchThree_TryHitSpots), until none is left. The matches
	/// made by the player's swap come first; any after them are cascades.
	/// </summary>
	private IEnumerator MatchThree_crHitMatches()
	{
		bool bHit = false;
		// Each step's matches are a destruction round of their own, begun before they are hit: a spot hit in the last step
		// and filled since is hit again (BoardSpot.HitCheck), or its new piece would stay matched, unhit and unselectable
		IncDestructionRound();
		for (int nFrame = 0; nFrame < kMaxHitMatchFrames; nFrame++)
		{
			MatchThree_TryHitSpots(isCascading ? null : SwapInfo);
			// Matches that hold a special piece still to go off wait for it (it goes off after the hits)
			if (!m_bMatchesDestected || m_pTryHitSpotsMatchBlocks.TrueForAll(MatchThree_AreSpecialPiecesInMatchActive))
			{
				break;
			}

			if (!bHit)
			{
				bHit = true;
				m_bSpotsHit = true;
				if (isCascading)
				{
					m_nNumCascadeMatches += 1;
				}
			}
			yield return null;
		}

		yield return StartCoroutine(MatchThree_crWaitForBlocksToDestroy());

		if (bHit)
		{
			isCascading = true;
		}
	}

	private bool MatchThree_IsBoardSettled()
	{
		return m_nNumBlocksBeingDestroyed == 0
			&& m_nBoardSpotHits == 0
			&& m_nPuzzlePieceHits == 0
			&& m_pActiveSpecialPieceSet.Count == 0
			&& m_pPendingPieces.Count == 0
			&& m_pDelayedPieces.Count == 0
			&& m_PostMoveQueue.Count == 0;
	}

	/// <summary>
	/// Before the next move (not at the round's start): the conveyor belts move one cell along; what they bring together is resolved.
	/// </summary>
	private IEnumerator crConveyorBelt(PuzzlePreEnableNextMoveCheckEvent ppe)
	{
		if (m_ConveyorBelts == null || m_ConveyorBelts.Count == 0 || roundOver || m_IgnoreSpecialPieceEffectsOnLevelLoad)
		{
			yield break;
		}

		List<ConveyorHelper> helpers = new List<ConveyorHelper>();
		foreach (Transport t in m_ConveyorBelts)
		{
			foreach (Transport.data d in t.dataSet)
			{
				helpers.Add(new ConveyorHelper(d));
			}
		}

		ZEventSystem.Raise(new ConveyorBeltEvent(true));
		float fStartTime = Time.time;
		while (true)
		{
			float fRatio = AIUtils.Ratio(Time.time, fStartTime, fStartTime + kConveyorBeltMoveTime);
			foreach (ConveyorHelper helper in helpers)
			{
				helper.Move(fRatio);
			}
			if (fRatio >= 1f)
			{
				break;
			}
			yield return null;
		}

		foreach (ConveyorHelper helper in helpers)
		{
			helper.Finish();
		}
		ZEventSystem.Raise(new ConveyorBeltEvent(false));

		ppe.RequestBuild();
		if (ppe.cbBuild)
		{
			yield return StartCoroutine(FillAndWait(PuzzleLevel.ChainBuilder.eTypes.fill));
		}
	}

	#endregion // Fill Loop

	#region Shuffle

	/// <summary>
	/// Shuffles the pieces that may move to other spots. True when the shuffle left a match on the board or no
	/// move, and another is needed; otherwise the pieces move to their new spots.
	/// </summary>
	private bool ShufflePieces(int nShuffleCounter)
	{
		HashSet<CRPair> noShuffle = new HashSet<CRPair>(puzzleLevelData.noShuffleCRPairs);
		List<PuzzlePiece> pieces = allPieces.Where(pp => pp != null && pp.boardSpot != null && !pp.IsDying
			&& MatchThree_PieceCanShuffle(pp) && !noShuffle.Contains(pp.coordinates)).ToList();
		if (pieces.Count < 2)
		{
			return false;
		}

		SavePieceMods(pieces);
		List<CRPair> targets = pieces.Select(pp => pp.coordinates).ToList();
		AIUtils.Shuffle(targets, PuzzleRandomNumberSequence.Get());
		for (int i = 0; i < pieces.Count; i++)
		{
			pieces[i].SwapTo(targets[i]);
		}

		CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
		CBoardAnalyzer.CSimpleBoard pSimpleBoard = m_pSimpleBoard;
		pSimpleBoard.Fill(this);
		pBoardAnalyzer.BuildInitialBoard(pSimpleBoard, true);
		bool bReshuffle = pBoardAnalyzer.CalcHasMatches(pSimpleBoard) || !pBoardAnalyzer.CalcHasPotentialMatches(pSimpleBoard, true);
		if (bReshuffle)
		{
			return true;
		}

		s_Log.Info("ShufflePieces", "Shuffled {0} pieces in {1} tries", pieces.Count, nShuffleCounter);
		foreach (PuzzlePiece pp in pieces)
		{
			pp.IsMovingAniShuffle = true;
			pp.SwapToCR(false, kShuffleMoveTime, 1, true, 0f);
			StartCoroutine(crEndShuffleMove(pp));
		}
		return false;
	}

	private IEnumerator crEndShuffleMove(PuzzlePiece pp)
	{
		while (pp != null && pp.IsMoving)
		{
			yield return null;
		}
		if (pp != null)
		{
			pp.IsMovingAniShuffle = false;
		}
	}

	#endregion // Shuffle

	#region Round End

	/// <summary>
	/// The win flow's moves-become-combos stage: every m_MovesPerReward moves left (seconds on a timed level)
	/// turn a random piece into a reward special piece, which flies in from the HUD, and score the bonus per move.
	/// The end-round blow up then sets the reward pieces off.
	/// </summary>
	private IEnumerator crHandleRemainingMoves(PuzzleLevelGameRes.MovesLeftReward mlr)
	{
		if (mlr == null || mlr.m_PiecesAwarded == null || mlr.m_PiecesAwarded.Count == 0)
		{
			yield break;
		}

		bool bTimed = puzzleLevelData.isTimed;
		int nLeft = bTimed ? timerEvent.timeLeft : movesEvent.movesLeft;
		int nRequirement = bTimed ? mlr.m_SecondsLeftRequirement : mlr.m_MovesLeftRequirement;
		int nPerReward = bTimed ? mlr.m_SecondsPerReward : mlr.m_MovesPerReward;
		if (nRequirement <= 0 || nPerReward <= 0 || nLeft < nRequirement)
		{
			yield break;
		}

		ZEventSystem.Raise(new RemainingMovesBannerEvent());
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.MovesLeftRewardsBegin, true));

		m_bCanTriggerMovesLeftRewards = !m_bTriggeredMovesLeftRewards;
		while (!m_bCanTriggerMovesLeftRewards)
		{
			yield return null;
		}

		HashSet<PuzzlePiece> rewardPieces = new HashSet<PuzzlePiece>(puzzleLevelData.noShuffleCRPairs.Select(c => GetPiece(new CRPair(c))));
		int nRewards = nLeft / nPerReward;
		for (int i = 0; i < nRewards; i++)
		{
			PuzzlePiece ppTarget = GetRandomPieceToReplace(rewardPieces);
			if (ppTarget == null)
			{
				break;
			}

			PuzzlePieceMod.eTypes eRewardMod = GetNextRewardModType(mlr, i);
			if (SpawnModTypeAtRandomLocation(eRewardMod, rewardPieces, ppTarget))
			{
				PuzzlePiece ppReward = GetPiece(ppTarget.coordinates);
				if (ppReward != null)
				{
					rewardPieces.Add(ppReward);
					StartMovesLeftRewardMove(ppReward, mlr.m_MoveTime, mlr);
				}
			}

			if (bTimed)
			{
				timerEvent.AdjustTimeLimit(-nPerReward);
			}
			else
			{
				movesEvent.AddMoves(-nPerReward, true);
			}
			progressEvent.AdjustScore(puzzleLevelGameRes.m_BonusMoveRewardPerMove * nPerReward);

			if (mlr.m_SpawnTime > 0f)
			{
				yield return new WaitForSeconds(mlr.m_SpawnTime);
			}
		}

		if (mlr.m_MoveTime > 0f)
		{
			yield return new WaitForSeconds(mlr.m_MoveTime);
		}

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.DoggySpawnComplete, true));
	}

	#endregion // Round End
}

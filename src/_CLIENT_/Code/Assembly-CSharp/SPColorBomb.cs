/*
 * Runs the colour bomb. After the activate and trigger effects, a ring grows from the bomb's spot
 * a little each frame. Full-board variants hit every spot the ring newly reaches. The other
 * variants gather the available pieces of the target matching type on those spots. The replace
 * variant also swaps gathered pieces for new pieces carrying the combo's mod. Once the ring
 * reaches the configured distance and a wait passes, the gathered pieces are hit, or enqueued as
 * pending, in coordinate order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using iAP;
using leash.core.subsystems;
using leash.core.logging;
using leash.game;

public class SPColorBomb : SpecialPiece
{
	protected override void OnStartInternal()
	{
		base.OnStartInternal ();
		AIUtils.SetLayerRecursive (m_pp.gameObject, LayerMask.NameToLayer ("Default"));
	}

	/// <summary>
	/// Pieces gathered during the sweep; they are hit only after the ring finishes, and
	/// AddPieceToHitList marks each one IsUsed until then.
	/// </summary>
	private List<PuzzlePiece> m_ppToHit = new List<PuzzlePiece>(96);
	/// <summary>
	/// Scratch list, cleared for each spot, holding the matching pieces of that spot for the
	/// replace pass.
	/// </summary>
	private List<PuzzlePiece> m_ppOnSpot = new List<PuzzlePiece>(8);
	private bool m_bReplacing;
	/// <summary>
	/// Set for DoubleColorBomb and ColorBombPlusColorChanger. In that mode whole spots are hit
	/// instead of matching pieces, and every on-board cell's fill is held.
	/// </summary>
	private bool m_bHittingAllBoardSpots;
	/// <summary>
	/// Keeps the cells whose fill was held, so exactly those cells are released after the sweep.
	/// </summary>
	private List<BoardCell> m_pBoardCellHolds = new List<BoardCell>(96);
	
	protected override IEnumerator crHitSpecialPiece(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		this.StartSpecialPieceStuff();

		Puzzle.get.ChangeToUnoccludedLayer (this.m_pp.gameObject);

		// Both mode flags are recomputed on each hit from the mod type, since the same component
		// decides its variant at hit time.
		m_bReplacing = ppm.m_Type == PuzzlePieceMod.eTypes.ReplaceColorBomb;
		m_bHittingAllBoardSpots = ppm.m_Type == PuzzlePieceMod.eTypes.DoubleColorBomb
				|| ppm.m_Type == PuzzlePieceMod.eTypes.ColorBombPlusColorChanger;
		BoardSpot bs = this.m_pp.boardSpotNearest ?? this.m_pp.boardSpot;
		// The explode sound in OnDestroy is suppressed for the full-board variants.
		m_PlayDestroyAudio = !m_bHittingAllBoardSpots;
		yield return base.StartCoroutine(this.crActivate(bUserTriggered));
		yield return base.StartCoroutine(this.crTrigger(false));
		yield return base.StartCoroutine(this.crDoRadialHits(bs, ppm, Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_RadialSpeed));
		yield return base.StartCoroutine(this.crWaitForDestroy(ppm, puzzle, bUserTriggered, bReuse));
		this.FinishSpecialPieceStuff(true);
		yield break;
	}

	bool m_PlayDestroyAudio;
	void OnDestroy()
	{
		if (m_PlayDestroyAudio)
		{
			ZEventSystem.Raise (new PlaySoundEvent("sfx_combo_color_clear_explode"));
		}
	}

	private IEnumerator crDoRadialHits(BoardSpot bs, PuzzlePieceMod ppm, float fSpeed)
	{
		// With no target type, the most common type on the board is chosen; if none exists, the
		// sweep ends here and nothing is hit.
		if (ppm.destroyedByPieceType == PuzzlePiece.eMatchingPieceType.none)
		{
			ppm.destroyedByPieceType = SpecialPiece.FindLargestMatchingTypeCount(PuzzlePiece.eMatchingPieceType.none);
			if (ppm.destroyedByPieceType == PuzzlePiece.eMatchingPieceType.none)
			{
				yield break;
			}
		}
		// The prefab for the target type is used only for its FX colour, which tints the spot
		// effects.
		PuzzlePiece ppPrefab = SubsystemContainerSingleton<GameSystems>.Get<IGameManager> ().levelSetPrefabs.getPiecePrefab(ppm.destroyedByPieceType, PuzzlePieceMod.eTypes.invalid).GetComponent<PuzzlePiece>();
		this.m_ppToHit.Clear();
		Puzzle.HitInfo pHitInfo = new Puzzle.HitInfo(0, 0f, false, false, bs.frosted, false);
		switch (ppm.m_Type)
		{
		case PuzzlePieceMod.eTypes.ColorBomb:
			pHitInfo.m_eSource = Puzzle.HitInfo.Source.ComboColorBombHit;
			break;
		case PuzzlePieceMod.eTypes.DoubleColorBomb:
			pHitInfo.m_eSource = Puzzle.HitInfo.Source.ComboDoubleColorBombClear;
			AchievementTracker.Instance.UpdateAchievementProgressInPuzzle(AchievementInfo.AchievementType.DoubleColorBomb, 1);
			break;
		case PuzzlePieceMod.eTypes.ReplaceColorBomb:
			pHitInfo.m_eSource = Puzzle.HitInfo.Source.ComboColorBombHit;
			break;
		case PuzzlePieceMod.eTypes.ColorBombPlusColorChanger:
			pHitInfo.m_eSource = Puzzle.HitInfo.Source.ComboColorChangerPlusColorBombClear;
			AchievementTracker.Instance.UpdateAchievementProgressInPuzzle(AchievementInfo.AchievementType.ColorBombXColorPainter, 1);
			break;
		}

		if (ppm.destroyedByPieceMod == PuzzlePieceMod.eTypes.RadialAI)
		{
			AchievementTracker.Instance.UpdateAchievementProgressInPuzzle(AchievementInfo.AchievementType.ParakeetXColorBomb, 1);
		}
		
		float fRadius = 0f;
		float fPrevRadius = -1f;
		this.m_pBoardCellHolds.Clear();
		// Fills stay held on every on-board cell for the whole sweep and are released once the
		// ring ends.
		if (this.m_bHittingAllBoardSpots)
		{
			foreach(BoardSpot pBoardSpot in Puzzle.get.board)
			{
				if (!pBoardSpot.offBoard)
				{
					this.m_pBoardCellHolds.Add(pBoardSpot.boardCell);
					pBoardSpot.boardCell.AddFillHold();
				}
			}
		}
		// The radius grows by fSpeed × deltaTime per frame: at speed 10 and 0.02 s frames it grows
		// 0.2 per frame, so a distance of 5 takes about 25 frames. The first call, with
		// fPrevRadius −1 and fRadius 0, covers the bomb's own spot.
		while (fRadius < Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_RadialDistance)
		{
			this.HitSpotsAtRadius(ppm, bs, fRadius, fPrevRadius, m_effects.m_HitPieceEffect, ppPrefab.m_FXColor, pHitInfo);
			yield return null;
			fPrevRadius = fRadius;

			fRadius += fSpeed * Time.deltaTime;
		}
		if (this.m_bHittingAllBoardSpots)
		{
			foreach (BoardCell pBoardCell in this.m_pBoardCellHolds)
			{
				pBoardCell.RemoveFillHold();
			}
		}
		this.StopIdleEffect ();
		yield return new WaitForSeconds(Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_PreDestroyWait);

		// Sorting by coordinates makes the pieces get hit or enqueued in board order, not in the
		// order the ring reached them.
		m_ppToHit.Sort (new Comparison<PuzzlePiece>(PuzzlePiece.ComparisonByCoordinates));
		foreach (PuzzlePiece current in this.m_ppToHit)
		{
			// The IsUsed mark set when the piece was gathered is cleared before the piece is hit
			// or enqueued.
			current.IsUsed = false;
			if (!(current == null) && current.IsAvailable)
			{
				if (this.m_bReplacing)
				{
					// In replace mode the gathered pieces, including the new replacements, go to
					// the match-three pending queue instead of being hit directly.
					Puzzle.get.MatchThree_EnqueuePendingPiece(current, pHitInfo.m_eSource, false);
				}
				else
				{
					Puzzle.get.HitPuzzlePiece(current, pHitInfo);
					// For pieces that survive the hit, the popup animation started at gather time
					// is frozen on its first frame (time 0, speed 0).
					if (!current.IsDying)
					{
						PieceEffect pPopupPieceEffect = Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_PopupPieceEffect;
						Animation pPieceAnimationLayer = current.GetAnimLayer((int)pPopupPieceEffect.m_pieceAnimLayer);
						if (pPieceAnimationLayer != null)
						{
							AnimationState pState = pPieceAnimationLayer[pPopupPieceEffect.m_animClip.name];
							if (pState != null)
							{
								pState.time = 0f;
								pState.speed = 0f;
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Visits every on-board, unclipped spot and acts only on those whose squared distance from the
	/// origin lies in (fPrevRadius², fRadius²]. Comparing squares avoids a square root. For
	/// example, with previous radius 1 and radius 1.5, a spot at distance 1.2 (1.44) is taken,
	/// while one at distance 1 (1) was already taken by an earlier frame. When fPrevRadius is
	/// negative, the lower bound is waived.
	/// </summary>
	private void HitSpotsAtRadius(PuzzlePieceMod ppm, BoardSpot bs, float fRadius, float fPrevRadius, PieceEffect pe, Color colorEffect, Puzzle.HitInfo pHitInfo)
	{
		PuzzlePiece.eMatchingPieceType destroyedByPieceType = ppm.destroyedByPieceType;
		float fRadiusSq = fRadius * fRadius;
		float fPrevRadiusSq = fPrevRadius * fPrevRadius;
		CRPair coords;
		for (int i = 0; i < Puzzle.get.rows; i++)
		{
			coords.row = i;
			for (int j = 0; j < Puzzle.get.cols; j++)
			{
				coords.col = j;
				BoardSpot boardSpotFast = Puzzle.get.GetBoardSpotFast(coords);
				if (!boardSpotFast.offBoard && !boardSpotFast.isScrollClipped)
				{
					Vector3 localPosition = boardSpotFast.localPosition;
					float sqrMagnitude = (localPosition - bs.localPosition).sqrMagnitude;
					if (sqrMagnitude <= fRadiusSq)
					{
						if (sqrMagnitude > fPrevRadiusSq || fPrevRadius < 0f)
						{
							Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_HitSpotEffect.PlayBoardSpotEffect(boardSpotFast, colorEffect, destroyedByPieceType, null);
							if (this.m_bHittingAllBoardSpots)
							{
								Puzzle.get.HitBoardSpot(boardSpotFast, pHitInfo, true);
							}
							else
							{
								
								this.m_ppOnSpot.Clear();
								foreach (PuzzlePiece puzzlePiece in boardSpotFast.piecesOnBoardspot)
								{
									if (!(puzzlePiece == null))
									{
										// A piece matches only when its type equals the target and
										// is not none.
										bool bMatchesType = puzzlePiece.m_MatchingPieceType == destroyedByPieceType && puzzlePiece.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none;
										if (puzzlePiece.IsAvailable && !puzzlePiece.IsBlocked)
										{
											if (bMatchesType)
											{
												this.m_ppOnSpot.Add(puzzlePiece);
												// In replace mode only clock pieces go straight onto
												// the hit list; other matching pieces are handled by
												// the replacement loop below.
												if (!this.m_bReplacing || puzzlePiece.IsClock())
												{
													this.AddPieceToHitList(puzzlePiece);
												}
											}
										}
									}
								}
								if (this.m_bReplacing)
								{
									foreach (PuzzlePiece ppOnSpot in this.m_ppOnSpot)
									{
										if (!ppOnSpot.IsAvailable)
										{
											continue;
										}
										if (!ppOnSpot.IsBlocked)
										{
											// A piece without the combo's mod is left alone if it
											// carries any other mod, and plain pieces fall through
											// to replacement. A piece counts as having the mod
											// when a line-clear combo meets any row or column
											// clear; such a piece is added to the hit list and is
											// also replaced.
											if (!ppOnSpot.HasMod(ppm.destroyedByPieceMod)
											    && !(PuzzlePieceMod.IsRowOrColumnClear(ppm.destroyedByPieceMod) && ppOnSpot.HasRowOrColumnClearMod()))
											{
												if (ppOnSpot.HasAnyMods())
												{
													continue;
												}
											}
											else
											{
												this.AddPieceToHitList(ppOnSpot);
											}
											GameObject gameObject = null;
											
											PuzzlePiece ppReplaced = this.ReplacePiece(ppm.destroyedByPieceType, ppm.destroyedByPieceMod, ppm.destroyedByPieceAITargeterPower, ppOnSpot, gameObject);
											if (ppReplaced != null)
											{
												StaticLogEmitter.Assert(ppReplaced.IsSpecialPiece, LogGroups.Game, "SPColorBomb", "HitSpotsAtRadius", "Why isn't this a special piece!");
												// The replacement is expected to be a special piece;
												// it joins the hit list so it is enqueued after the
												// sweep.
												this.AddPieceToHitList(ppReplaced);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
		
	/// <summary>
	/// Marks the piece as used, queues it for the post-sweep pass and starts its popup effect right
	/// away.
	/// </summary>
	private void AddPieceToHitList(PuzzlePiece pp)
	{
		pp.IsUsed = true;
		this.m_ppToHit.Add(pp);
		Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_ColorBomb.m_PopupPieceEffect.PlayPieceEffect(pp, null);
	}
}

/*
 * Ranks board spots for an AI targeter. BuildTargetedSpots first rebuilds the active weight sets
 * from the active objectives. It then walks the board, skipping claimed spots, off-board or
 * clipped spots and unavailable pieces. Each remaining spot gets a pooled ScoredTarget that
 * FillOutScoreTarget fills by summing per-objective weights over every active set plus a random
 * term. Targets with nonzero scores are sorted highest first into m_pScoredTargetList; if none
 * score, zero-scored ones get random scores instead. Claims made through StartTargeting are
 * cleared when the pre-enable-next-move-check event fires, which is registered in OnEnable and
 * removed in OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

public class AITargetingManager : MonoBehaviour
{
	/// <summary>
	/// Flat bonus for special cases. It is added once per active weight set for an encased or
	/// blocked dropper, once in total for a spot below an on-screen dropper, and once in total for
	/// board reveal.
	/// </summary>
	private const int kSpecialCaseWeightAdjust = 100;

	// Fields
	private Stack<ScoredTarget> m_pScoredTargetPool;
	/// <summary>
	/// Ranked output of BuildTargetedSpots, highest score first. Its entries are also pushed back
	/// onto the pool, so they stay valid only until the next BuildTargetedSpots call reuses them.
	/// </summary>
	public List<ScoredTarget> m_pScoredTargetList { get; private set; }
	/// <summary>
	/// Spots claimed between StartTargeting and StopTargeting; BuildTargetedSpots skips them.
	/// Because this is a set, claiming a spot twice has no extra effect and one StopTargeting
	/// releases it.
	/// </summary>
	private HashSet<BoardSpot> m_pCurrentlyTargeted = new HashSet<BoardSpot>();
	private ZEventBank m_EventBank;
	/// <summary>
	/// One weight set per active objective kind, rebuilt at the start of each BuildTargetedSpots.
	/// Every Calculate method adds its weight once per set, so with two sets active a combo piece
	/// gains both sets' m_ComboPieceWeight.
	/// </summary>
	private List<PuzzleLevelGameRes.AITargetWeights> m_ActiveWeightSettings = new List<PuzzleLevelGameRes.AITargetWeights>();
	public PuzzleLevelGameRes.AITargeterSettings Settings { get; private set; }

	void Awake() {
		// Pre-fills 96 reusable targets; BuildTargetedSpots adds more on demand when the board
		// needs them.
		this.m_pScoredTargetPool = new Stack<ScoredTarget>(96);
		for (int i = 0; i < 96; ++i) {
			this.m_pScoredTargetPool.Push (new ScoredTarget());
		}
		this.m_pScoredTargetList = new List<ScoredTarget>(96);

		// Settings are read once, so Puzzle.get must already hold its level data when this Awake
		// runs.
		Settings = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_AITargeterSettings;
	}

	void OnEnable() {
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzlePreEnableNextMoveCheckEvent>(OnPuzzlePreEnableNextMoveCheckEvent)
			);
	}

	// Methods
	public void StartTargeting(BoardSpot pBS) {
		this.m_pCurrentlyTargeted.Add(pBS);
	}

	public void StopTargeting(BoardSpot pBS) {
		this.m_pCurrentlyTargeted.Remove(pBS);
	}

	public void BuildTargetedSpots() {
		BuildActiveWeightList();

		this.m_pScoredTargetList.Clear();
		// Zero-scored targets, kept only as the fallback used when no spot scores nonzero.
		List<ScoredTarget> unweightedTargets = new List<ScoredTarget>();
		foreach (BoardSpot pBS in Puzzle.get.board) {
			if (this.m_pCurrentlyTargeted.Contains(pBS)) {
				continue;
			}
			if (pBS.offBoard || pBS.isScrollClipped) {
				continue;
			}
			if (pBS.puzzlePiece != null && !pBS.puzzlePiece.IsAvailable) {
				continue;
			}
			
			if (this.m_pScoredTargetPool.Count <= 0) {
				m_pScoredTargetPool.Push(new ScoredTarget());
			}
			ScoredTarget pScoredTarget = this.m_pScoredTargetPool.Pop();
			FillOutScoreTarget(pScoredTarget, pBS);
			// A target is kept when its total is nonzero, negative totals included. Zero-scored
			// targets are collected only while no scored target has been found yet, so zero scores
			// met after the first scored spot are dropped.
			if (pScoredTarget.m_nScore != 0 && pScoredTarget.m_pBS != null) {
				this.m_pScoredTargetList.Add(pScoredTarget);
			} else if (m_pScoredTargetList.Count == 0) {
				unweightedTargets.Add(pScoredTarget);
			}
		}
		// SortTargets orders by descending score; for example, scores 5, 30 and -10 become 30, 5,
		// -10.
		this.m_pScoredTargetList.Sort(SortTargets);

		// push weighted tiles back in the pool
		if (m_pScoredTargetList.Count > 0) {
			for (int i = 0; i < m_pScoredTargetList.Count; ++i)
				m_pScoredTargetPool.Push(m_pScoredTargetList[i]);
		} else { // or go nuts with random, if everything is weight 0
			// Every candidate scored zero, so each gets Random.Range(0, 20), which is 0 to 19
			// because the integer maximum is exclusive, and the sort then gives a random order.
			for (int i = 0; i < unweightedTargets.Count; ++i) {
				unweightedTargets[i].m_nScore = Random.Range(0, 20);
				m_pScoredTargetList.Add(unweightedTargets[i]);
				m_pScoredTargetPool.Push(unweightedTargets[i]);
			}
			m_pScoredTargetList.Sort(SortTargets);
			unweightedTargets.Clear();
		}
	}

	/// <summary>
	/// Order matters here. The dropper step can reset weight to 0, wiping the recipe or score-zone
	/// weight added before it, while obstacle, combo, distractor and random weights are added after
	/// it.
	/// </summary>
	private void FillOutScoreTarget(ScoredTarget pScoredTarget, BoardSpot pBS) {
		pScoredTarget.m_pBS = pBS;
		int weight = 0;

		ObjectiveManager objectiveManager = ObjectiveManager.get;

		// Recipe and score-zone weighting are alternatives; under recipe objectives a score-zone
		// bonus comes only from CalculateForRecipeObjective.
		if (objectiveManager.IsAnyActiveObjectiveMatchingPieceType) {
			CalculateForRecipeObjective(pScoredTarget, pBS, ref weight);
		} else { // these two are exclusive by design
			CalculateForScoreZone(pBS, ref weight);
		}

		if (objectiveManager.IsAnyActiveObjectiveDropper) {
			CalculateForDropObjective(pBS, ref weight);
		}
		
		if (objectiveManager.IsAnyActiveObjectiveBoardReveal) {
			CalculateForBoardReveal(pBS, ref weight);
		}

		if (objectiveManager.IsAnyActiveObjectiveDigging) {
			CalculateForBoardDigging(pBS, ref weight);
		}

		if (objectiveManager.IsAnyActiveObjectiveNormanLight) {
			CalculateForNormanLights(pBS, ref weight);
		}

		CalculateForObstacle(pBS, ref weight);
		CalculateForComboTiles(pBS, ref weight);
		
		CalculateForDistractor(pBS, ref weight);
		
		ApplyRandomWeight(ref weight);
		pScoredTarget.m_nScore = weight;
	}

	/// <summary>
	/// Only spots holding a piece or blocker count. A Positive zone adds m_ScoreZoneWeight per set,
	/// and any other non-None mode adds m_NegativeScoreZoneWeight.
	/// </summary>
	private void CalculateForScoreZone(BoardSpot pBS, ref int weight) {
		// Only prioritize playing matches in score Zone if tiles are in there
		if (pBS.hasBlocker || pBS.puzzlePiece != null) {
			ScoreZone.Mode scoreZone = ScoreZone.IsInAnyZone(pBS.coordinates);
			
			if (scoreZone != ScoreZone.Mode.None) {
				for (int i = 0; i < m_ActiveWeightSettings.Count; ++i)
					weight += (scoreZone == ScoreZone.Mode.Positive) ? m_ActiveWeightSettings[i].m_ScoreZoneWeight : m_ActiveWeightSettings[i].m_NegativeScoreZoneWeight;
			}
		}
	}

	private void CalculateForDistractor(BoardSpot pBS, ref int weight) {
		if (pBS != null && pBS.boardCell != null &&
		    pBS.boardCell.isInIceBlock && pBS.boardCell.iceBlock.IceBlockType == PuzzleLevel.IceBlockData.eIceBlockTypes.BirdDistractor) {
			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i)
				weight += m_ActiveWeightSettings[i].m_DistractorWeight;
		}
	}

	private void CalculateForComboTiles(BoardSpot pBS, ref int weight) {
		PuzzlePiece pPiece = pBS.puzzlePiece;
		if (pPiece != null) {
			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
				// Combo pieces take the combo weight only; other pieces count as normal tiles only
				// when their matching type is not none.
				if (pPiece.IsComboPiece) {
					weight += m_ActiveWeightSettings[i].m_ComboPieceWeight;
				} else if (pPiece.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none) {
					weight += m_ActiveWeightSettings[i].m_NormalTileWeight;
				}
			}
		}
	}

	/// <summary>
	/// Each obstacle feature adds on its own, so a spot with both a lock wall and jelly gains both
	/// weights for every set.
	/// </summary>
	private void CalculateForObstacle(BoardSpot pBS, ref int weight) {
		for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
			if (pBS.m_LockWall > 0)
				weight += m_ActiveWeightSettings[i].m_LockWallWeight;
			if (pBS.encased)
				weight += m_ActiveWeightSettings[i].m_LockedWeight;
			if (pBS.m_Block > 0)
				weight += m_ActiveWeightSettings[i].m_BreakableWallWeight;
			if (pBS.SquirrelWall != null)
				weight += m_ActiveWeightSettings[i].m_EvilWallWeight;
			if (pBS.hasJelly)
				weight += m_ActiveWeightSettings[i].m_WrapperWeight;
			PuzzlePiece pPuzzlePiece = pBS.puzzlePiece;
			if (pPuzzlePiece != null) {
				if (pPuzzlePiece.m_PieceType == CommonLevelSetRes.ePrefabTypes.TileEaterNormal ||
				    pPuzzlePiece.m_PieceType == CommonLevelSetRes.ePrefabTypes.TileEaterHard)
					weight += m_ActiveWeightSettings[i].m_TileEaterWeight;
				if (pPuzzlePiece.m_PieceType == CommonLevelSetRes.ePrefabTypes.MoveableWall)
					weight += m_ActiveWeightSettings[i].m_MovableWallWeight;
			}
		}
	}

	private void ApplyRandomWeight(ref int score) {
		score += PuzzleRandomNumberSequence.Get().Range(0, Settings.m_RandomWeight);
	}

	/// <summary>
	/// A dropper spot that is encased or blocked gets m_BelowDropperWeight plus 100 for each set,
	/// while a free dropper spot has its whole weight so far reset to 0. Any other spot is weighted
	/// when a dropper sits above it in its column.
	/// </summary>
	private void CalculateForDropObjective(BoardSpot pBS, ref int weight) {
		if (pBS.puzzlePiece != null && pBS.puzzlePiece.IsDropper) {
			if (pBS.encased || pBS.hasBlocker) {
				for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
					weight += m_ActiveWeightSettings[i].m_BelowDropperWeight;
					weight += kSpecialCaseWeightAdjust;
				}
			} else {
				weight = 0;
			}
		} else {
			// Counts empty, on-board spots below this one, down to where GetBoardSpot returns
			// null.
			int emptyCellCount = 0;
			BoardSpot pDownBS = Puzzle.get.GetBoardSpot(pBS.coordinates + CRPair.down);
			while (pDownBS != null) {
				if (pDownBS.puzzlePiece == null && !pDownBS.offBoard) {
					emptyCellCount++;
				}
				pDownBS = Puzzle.get.GetBoardSpot(pDownBS.coordinates + CRPair.down);
			}
			// Counts every spot above, empty or not, up to and including the first dropper, which
			// gives the dropper's distance.
			int emptyBoardSpots = 0;
			bool bFoundDropper = false;
			bool bOnScreen = false;
			BoardSpot pUpBS = Puzzle.get.GetBoardSpot(pBS.coordinates + CRPair.up);
			while (pUpBS != null) {
				emptyBoardSpots++;
				if (pUpBS.puzzlePiece != null && pUpBS.puzzlePiece.IsDropper) {
					bFoundDropper = true;
					if (!pUpBS.puzzlePiece.isScrollClipped)
						bOnScreen = true;
					break;
				}
				pUpBS = Puzzle.get.GetBoardSpot(pUpBS.coordinates + CRPair.up);
			}
			// && binds tighter than ||, so the spot is weighted when a dropper is above and either
			// fewer empty cells lie below than the distance to the dropper with a piece on this
			// spot, or the spot is blocked. Example: dropper 3 spots up, 1 empty cell below, spot
			// holds a piece; 1 < 3, so each set's m_BelowDropperWeight is added, plus 100 once if
			// the dropper is not scroll-clipped.
			if (bFoundDropper && (emptyCellCount < emptyBoardSpots && pBS.puzzlePiece != null || pBS.blocked)) {
				for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
					weight += m_ActiveWeightSettings[i].m_BelowDropperWeight;
				}
				if (bOnScreen)
					weight += kSpecialCaseWeightAdjust;
			}
		}
	}

	private void CalculateForRecipeObjective(ScoredTarget pScoredTarget, BoardSpot pBS, ref int weight) {
		bool bMatchesObjective = false;
		bool bInsideGoalRad = false;

		PuzzlePiece pPiece = pBS.puzzlePiece;
		// An encased piece or an empty spot is judged by the object in pBS.Case instead of by the
		// piece.
		if (pPiece != null && !pBS.encased) {
			bMatchesObjective = pPiece.IsRecipeItem();
		} else {
			bMatchesObjective = CheckIfBlockerIsRecipeGoal(pBS.Case);
		}

		if (bMatchesObjective) {
			ScoreZone.Mode scoreZone = ScoreZone.IsInAnyZone(pBS.coordinates);
			bInsideGoalRad = (scoreZone == ScoreZone.Mode.Positive);

			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i)
				weight += m_ActiveWeightSettings[i].m_RecipePieceWeight;
		}

		// The zone bonus needs a matching spot inside a Positive zone, since bInsideGoalRad is set
		// only for matching spots.
		if (bInsideGoalRad) {
			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i)
				weight += m_ActiveWeightSettings[i].m_ScoreZoneWeight;
		}
	}

	/// <summary>
	/// Returns true only when the object has an ObjectiveTracker whose type belongs to an active,
	/// still incomplete matching-piece objective; null or untracked objects give false.
	/// </summary>
	private bool CheckIfBlockerIsRecipeGoal(GameObject objectToCheck) {
		bool matches = false;
		
		if (objectToCheck != null)
		{
			ObjectiveTracker tracker = objectToCheck.GetComponent<ObjectiveTracker>();
			
			if (tracker != null && ObjectiveManager.get.CalcIsAnyActiveObjectiveMatchingPieceTypeIncomplete(tracker.m_Type))
			{
				matches = true;
			}
		}
		
		return matches;
	}

	/// <summary>
	/// Adds the flat bonus once, however many weight sets are active.
	/// </summary>
	void CalculateForBoardReveal(BoardSpot pBS, ref int score) {
		if (pBS.puzzlePiece != null && pBS.hasJelly && !pBS.hasBlocker && !pBS.encased) {
			score += kSpecialCaseWeightAdjust;
		}
	}

	void CalculateForBoardDigging(BoardSpot pBS, ref int score) {
		if (Puzzle.get.m_pBoardRevealManager.IsCoordinateHoldingReveal(pBS.coordinates)) {
			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
				score += m_ActiveWeightSettings[i].m_DiggingItemWeight;
			}
		}
	}

	/// <summary>
	/// Light states other than the three listed add nothing.
	/// </summary>
	void CalculateForNormanLights(BoardSpot pBS, ref int score) {
		switch (pBS.m_NormanLight.LightState) {
		case NormanLight.NormanLightState.Unlit:
			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
				score += m_ActiveWeightSettings[i].m_NormanUnlitWeight;
			}
			break;
		case NormanLight.NormanLightState.HalfLit:
			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
				score += m_ActiveWeightSettings[i].m_NormanHalfLitWeight;
			}
			break;
		case NormanLight.NormanLightState.Lit:
			for (int i = 0; i < m_ActiveWeightSettings.Count; ++i) {
				score += m_ActiveWeightSettings[i].m_NormanLitWeight;
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Comparison for List.Sort giving descending order. Ties return 0, and List.Sort is not
	/// stable, so tied targets may end in any order.
	/// </summary>
	private int SortTargets(ScoredTarget sp1, ScoredTarget sp2) {
		if (sp1.m_nScore == sp2.m_nScore) {
			return 0;
		} else if (sp1.m_nScore > sp2.m_nScore) {
			return -1;
		}
		return 1;
	}

	void OnDisable() {
		// Guards against OnDisable running without an earlier OnEnable.
		if (m_EventBank == null)
			return;

		m_EventBank.RemoveAll();
	}

	void OnPuzzlePreEnableNextMoveCheckEvent(PuzzlePreEnableNextMoveCheckEvent e) {
		// Assume a clean check of targets after fresh board
		this.m_pCurrentlyTargeted.Clear();
	}

	void BuildActiveWeightList() {
		m_ActiveWeightSettings.Clear();

		if (ObjectiveManager.get.IsAnyActiveObjectiveMatchingPieceType) {
			m_ActiveWeightSettings.Add(Settings.m_RecipeWeights);
		}
		if (ObjectiveManager.get.IsAnyActiveObjectiveBoardReveal) {
			m_ActiveWeightSettings.Add(Settings.m_RevealWeights);
		}
		if (ObjectiveManager.get.IsAnyActiveObjectiveDropper) {
			m_ActiveWeightSettings.Add(Settings.m_DropperWeights);
		}
		if (ObjectiveManager.get.IsAnyActiveObjectiveSquirrel) {
			m_ActiveWeightSettings.Add(Settings.m_SquirrelsWeights);
		}
		if (ObjectiveManager.get.IsAnyActiveObjectiveDigging) {
			m_ActiveWeightSettings.Add(Settings.m_DiggingWeights);
		}
		if (ObjectiveManager.get.IsAnyActiveObjectiveNormanLight) {
			m_ActiveWeightSettings.Add(Settings.m_NormanLightWeights);
		}

		// The score weights are used only when no objective-specific set applies.
		if (m_ActiveWeightSettings.Count == 0) {
			m_ActiveWeightSettings.Add(Settings.m_ScoreWeights);
		}
	}

	/// <summary>
	/// Pooled record pairing a board spot with its summed score.
	/// </summary>
	public class ScoredTarget
	{
		// Fields
		public int m_nScore;
		public BoardSpot m_pBS;
	}
}

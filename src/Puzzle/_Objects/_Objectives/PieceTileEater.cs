/*
 * Runs a tile-eating piece. When asked to eat, it scores neighbouring spots and, for the best few
 * up to its eat count, fires a directional eat animation. Each target is stored under the
 * animation state event that matches its trigger, and the target piece dies only when that event
 * returns from this Animator. Tuning (easy or hard) sets the hits to clear, the eat count,
 * diagonal targeting and the objective chance. Hits on the piece update a label, or at zero start
 * its own destroy animation, which ends with DestroyFrog.
 */
using Assets.Pets.Scripts;
using leash.core.localization.ui;
using leash.core.subsystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PieceTileEater : MonoBehaviour {
	private const string k_EatLeftTrigger = "Destroy_Left";
	private const string k_EatRightTrigger = "Destroy_Right";
	private const string k_EatUpTrigger = "Destroy_Up";
	private const string k_EatDownTrigger = "Destroy_Down";
	private const string k_DestroyTrigger = "jump";
	private const string k_EquipShieldTrigger = "EquipShield";
	private const string k_DestroyShieldTrigger = "BreakShield";
	/// <summary>
	/// Z value written into the position when the sprite is lifted above the board occluder.
	/// </summary>
	private const int k_BoardOccluderAdjustment = 4;

	private SpriteRenderer m_Sprite;

	public bool m_UseHardTuning;
	public GameObject m_EatFX;
	public TMPro_LocalizedLabel m_HitsLabel;

	/// <summary>
	/// Pairs a neighbouring board spot with its eat score; the list of these is sorted highest
	/// first.
	/// </summary>
	public class ScoredSpot {
		public int m_nScore;
		public BoardSpot m_pBS;
	}

	private PuzzleLevelGameRes.TileEaterTuning m_pTuning;
	private ZEventBank m_EventBank;

	public PuzzlePiece m_pPuzzlePiece { get; private set; }
	public bool m_bEating { get; private set; }

	private Animator m_AnimationController;
	/// <summary>
	/// Holds one spot per state event key, so a later target with the same key replaces an earlier
	/// one that is still pending.
	/// </summary>
	private Dictionary<MecanimTracker.StateEvents, BoardSpot> m_SpotsToHitOnMecanimEvent;
	private ObjectiveTracker m_ObjectiveTracker;
	/// <summary>
	/// Reused on every eat call and cleared at the start of CalcEatSpots.
	/// </summary>
	private List<ScoredSpot> m_pScoredSpotList = new List<ScoredSpot>(8);

	public class CreatedEvent : ZGameEvent {
		public PieceTileEater m_pTileEater { get; private set; }

		public CreatedEvent(PieceTileEater pTileEater) {
			m_pTileEater = pTileEater;
		}
	}

	public class DestroyedEvent : ZGameEvent {
		public PieceTileEater m_pTileEater { get; private set; }

		public DestroyedEvent(PieceTileEater pTileEater) {
			m_pTileEater = pTileEater;
		}
	}

	/// <summary>
	/// Creation is announced, and the listener bank and spot map are rebuilt, on every enable;
	/// OnDisable undoes each step.
	/// </summary>
	private void OnEnable() {
		ZEventSystem.Raise(new CreatedEvent(this));
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzlePieceTookHitEvent>(OnPuzzlePieceTookHitEvent),
			ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent)
		);
		m_SpotsToHitOnMecanimEvent = new Dictionary<MecanimTracker.StateEvents, BoardSpot>();
	}

	private void OnDisable() {
		if (m_EventBank != null) {
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}

		// Pending targets are dropped on disable, so a later directional event finds no stored
		// spot.
		m_SpotsToHitOnMecanimEvent.Clear();
		m_SpotsToHitOnMecanimEvent = null;
		ZEventSystem.Raise(new DestroyedEvent(this));
	}

	private void Start() {
		m_pPuzzlePiece = gameObject.GetComponent<PuzzlePiece>();
		m_ObjectiveTracker = gameObject.GetComponent<ObjectiveTracker>();
		m_bEating = false;
		m_AnimationController = gameObject.GetComponentInChildren<Animator>();
		m_Sprite = gameObject.GetComponentInChildren<SpriteRenderer>();
		// Hard tuning also plays the shield-equip trigger; either tuning's hit count seeds the
		// piece's remaining hits.
		if (m_UseHardTuning) {
			m_pTuning = Puzzle.get.puzzleLevelGameRes.m_TileEaterTuningHard;
			m_AnimationController.SetTrigger(k_EquipShieldTrigger);
		} else {
			m_pTuning = Puzzle.get.puzzleLevelGameRes.m_TileEaterTuningEasy;
		}

		SetHitsRemaining(m_pTuning.m_NumberOfHitsToClear);
	}

	private void SetHitsRemaining(int nHitsRemaining) {
		m_pPuzzlePiece.m_HitsRemaining = nHitsRemaining;
		UpdateHitsLabel(nHitsRemaining);
	}

	/// <summary>
	/// Only counts above one are shown. For example, 3 shows "3", while 1 or 0 shows an empty
	/// label.
	/// </summary>
	private void UpdateHitsLabel(int nHitsRemaining) {
		if (nHitsRemaining > 1) {
			UIGlobal.setLabelTextSafe(m_HitsLabel, nHitsRemaining.ToString());
		} else {
			UIGlobal.setLabelTextSafe(m_HitsLabel, string.Empty);
		}
	}

	/// <summary>
	/// Only hits on this piece count. At zero hits left it plays the removal sound and lifts the
	/// sprite above the occluder; above zero it refreshes the label and plays the shield-break
	/// trigger.
	/// </summary>
	private void OnPuzzlePieceTookHitEvent(PuzzlePieceTookHitEvent e) {
		if (e.m_pPuzzlePiece == m_pPuzzlePiece && m_pPuzzlePiece.m_HitsRemaining == 0) {
			SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_frog_remove", SFXFlags.None);
			SetSpriteToDrawAboveOccluder();
			// A missing tracker means no objective blocks the destroy animation; otherwise the
			// animation waits until no active objective for the tracker's type is incomplete.
			if (m_ObjectiveTracker == null || !ObjectiveManager.get.CalcIsAnyActiveObjectiveMatchingPieceTypeIncomplete(m_ObjectiveTracker.m_Type)) {
				m_AnimationController.SetTrigger(k_DestroyTrigger);
			}
		} else if (e.m_pPuzzlePiece == m_pPuzzlePiece) {
			UpdateHitsLabel(m_pPuzzlePiece.m_HitsRemaining);
			m_AnimationController.SetTrigger(k_DestroyShieldTrigger);
		}
	}

	/// <summary>
	/// Switches the sorting layer and sets z so the dying piece draws over the board occluder.
	/// </summary>
	private void SetSpriteToDrawAboveOccluder() {
		m_Sprite.sortingLayerName = "PuzzleGrid Above Board";

		Vector3 xPos = gameObject.transform.position;
		xPos.z = k_BoardOccluderAdjustment;
		gameObject.transform.position = xPos;
	}

	public void DoEat(HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet, HashSet<Objective.Types> pMatchingObjectiveTypeSet) {
		// Does nothing when this piece's own spot is scroll-clipped.
		if (m_pPuzzlePiece.boardSpot != null && m_pPuzzlePiece.boardSpot.isScrollClipped) {
			return;
		}

		StartCoroutine(crDoEat(pAllPotentialMatchBoardSpotSet, pMatchingObjectiveTypeSet));
	}

	private IEnumerator crDoEat(HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet, HashSet<Objective.Types> pMatchingObjectiveTypeSet) {
		if (m_pPuzzlePiece.boardSpot != null) {
			CalcEatSpots(pAllPotentialMatchBoardSpotSet, pMatchingObjectiveTypeSet);

			// Runs in full on the StartCoroutine call, because the body never yields before yield
			// break. Every list entry uses up one eat, even when its spot has no piece. For
			// example, with 2 eats and scores 25, 13 and 4, the spots scored 25 and 13 are
			// targeted.
			int nEatsRemaining = m_pTuning.m_NumberOfEats;
			int nScoredSpotIndex = 0;
			while (nEatsRemaining > 0) {
				if (nScoredSpotIndex >= m_pScoredSpotList.Count) {
					break;
				}

				BoardSpot pEatSpot = m_pScoredSpotList[nScoredSpotIndex].m_pBS;

				if (pEatSpot.puzzlePiece != null) {
					m_bEating = true;
					SetTriggerBaseOnBoardSpotPosition(pEatSpot);
				}

				++nScoredSpotIndex;
				--nEatsRemaining;
			}
		}
		yield break;
	}

	/// <summary>
	/// Picks the direction from world positions, checking x before y, so a diagonal target is
	/// treated as left or right. Each branch pairs a trigger with the state event key that later
	/// kills the stored spot.
	/// </summary>
	private void SetTriggerBaseOnBoardSpotPosition(BoardSpot boardSpot) {
		Vector3 v = m_pPuzzlePiece.boardSpot.transform.position;
		Vector3 target = boardSpot.transform.position;

		// A target with larger x uses the Destroy_Left trigger and the FrogDestroyLeft key.
		if (target.x > v.x) {
			m_SpotsToHitOnMecanimEvent[MecanimTracker.StateEvents.FrogDestroyLeft] = boardSpot;
			m_AnimationController.SetTrigger(k_EatLeftTrigger);
		} else if (target.x < v.x) {
			m_SpotsToHitOnMecanimEvent[MecanimTracker.StateEvents.FrogDestroyRight] = boardSpot;
			m_AnimationController.SetTrigger(k_EatRightTrigger);
		} else if (target.y < v.y) {
			m_SpotsToHitOnMecanimEvent[MecanimTracker.StateEvents.FrogDestroyDown] = boardSpot;
			m_AnimationController.SetTrigger(k_EatDownTrigger);
		} else {
			m_SpotsToHitOnMecanimEvent[MecanimTracker.StateEvents.FrogDestroyUp] = boardSpot;
			m_AnimationController.SetTrigger(k_EatUpTrigger);
		}
	}

	private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e) {
		// Ignores state events from other Animators, because every tile eater listens on the same
		// event system.
		if (e.CallingAnimator == m_AnimationController) {
			switch (e.m_StateEvent) {
				case MecanimTracker.StateEvents.FrogDestroyUp:
				case MecanimTracker.StateEvents.FrogDestroyLeft:
				case MecanimTracker.StateEvents.FrogDestroyRight:
				case MecanimTracker.StateEvents.FrogDestroyDown:
					BoardSpot boardspot = null;
					m_SpotsToHitOnMecanimEvent.TryGetValue(e.m_StateEvent, out boardspot);
					if (boardspot != null) {
						m_SpotsToHitOnMecanimEvent.Remove(e.m_StateEvent);
						TryToDestroyPieceAtBoardSpot(boardspot);
					}
					// This runs even when no spot was stored, so any directional event that leaves
					// the map empty ends eating.
					if (m_SpotsToHitOnMecanimEvent.Count == 0) {
						m_bEating = false;
					}
					break;
				case MecanimTracker.StateEvents.DestroyFrog:
					ZDestroy.Destroy(gameObject);
					break;
			}
		}
	}

	private void TryToDestroyPieceAtBoardSpot(BoardSpot boardSpot) {
		// The piece is checked again because the spot may have emptied between the trigger and the
		// animation event. The FX is built on the piece before Die is called with the burned type.
		if (boardSpot.puzzlePiece != null) {
			if (m_EatFX != null) {
				Prefabber.Build(m_EatFX, boardSpot.puzzlePiece.transform, true);
			}
			boardSpot.puzzlePiece.Die(PuzzlePieceDestroyed.types.burned);
			SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_frog_destroyer", SFXFlags.None);
		}
	}

	/// <summary>
	/// Scores each relative neighbour of this piece's coordinates. It skips diagonals unless tuning
	/// allows them, and skips spots that are missing, off the board, empty, not moveable,
	/// scroll-clipped or holding a non-matching piece.
	/// </summary>
	private void CalcEatSpots(HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet, HashSet<Objective.Types> pMatchingObjectiveTypeSet) {
		m_pScoredSpotList.Clear();

		CRPair cur = m_pPuzzlePiece.boardSpot.coordinates;
		foreach (CRPair cr in CRPair.m_Relatives) {
			CRPair xRow = cr + cur;
			if (xRow.IsOnDiagonal(cur) && !m_pTuning.m_CanTargetDiagonal) {
				continue;
			}

			BoardSpot boardSpot = Puzzle.get.GetBoardSpot(xRow);
			if (boardSpot == null || boardSpot.offBoard || boardSpot.puzzlePiece == null || !boardSpot.moveable || boardSpot.isScrollClipped) {
				continue;
			}

			if (boardSpot.puzzlePiece.m_MatchingType == PuzzlePiece.eMatchingTypes.nonmatching) {
				continue;
			}

			ScoredSpot xData = new ScoredSpot();
			xData.m_pBS = boardSpot;
			xData.m_nScore = CalcEatScore(boardSpot, pAllPotentialMatchBoardSpotSet, pMatchingObjectiveTypeSet);
			m_pScoredSpotList.Add(xData);
		}

		if (m_pScoredSpotList.Count > 0) {
			// Sorts in descending order of score by comparing the second item to the first.
			m_pScoredSpotList.Sort((ScoredSpot pData1, ScoredSpot pData2) => {
				return pData2.m_nScore.CompareTo(pData1.m_nScore);
			});
		}
	}

	/// <summary>
	/// The score is 10 if the spot is in a potential match, plus 20 if the piece's tracker type is
	/// in the objective set and a chance roll beats m_TargetRecipeObjectiveChance, plus a Range(0,
	/// 6) draw. For example, a matched spot that passes the roll and draws 3 scores 33. A null or
	/// empty objective set skips the roll.
	/// </summary>
	private int CalcEatScore(BoardSpot pBoardSpot, HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet, HashSet<Objective.Types> pMatchingObjectiveTypeSet) {
		int nScore = 0;
		PuzzlePiece pPuzzlePiece = pBoardSpot.puzzlePiece;

		// up score if part of a potential match
		if (pAllPotentialMatchBoardSpotSet.Contains(pBoardSpot)) {
			nScore += 10;
		}

		// up score if objective type matching recipe milestone
		if (pPuzzlePiece != null && pMatchingObjectiveTypeSet != null && pMatchingObjectiveTypeSet.Count > 0) {
			ObjectiveTracker pOT = pPuzzlePiece.GetObjectiveTracker();
			if (pOT != null && pMatchingObjectiveTypeSet.Contains(pOT.m_Type)) {
				if (PuzzleRandomNumberSequence.Get().Range(0f, 1f) < m_pTuning.m_TargetRecipeObjectiveChance) {
					nScore += 20;
				}
			}
		}

		// add random factor
		nScore += PuzzleRandomNumberSequence.Get().Range(0, 6);

		return nScore;
	}
}

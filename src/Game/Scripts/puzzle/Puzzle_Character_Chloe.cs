/*
 * Adds Chloe-specific behaviour on top of the Puzzle_Character on the same object. It subscribes
 * to that component's trigger callback to veto animations and start movie breakouts, and it
 * listens for feedback and Mecanim state events. High cascade feedback fires up to
 * m_MaxGrabTilesOccurance Tiles_Cleared animations, and the GrabTile and DestroyTile animation
 * events spawn a random puzzle piece at an attach point and return it. Start must set
 * m_PuzzleCharacter before any event reaches these handlers.
 */
using leash.game.cascadefeedback;
using UnityEngine;
using System.Linq;

/// <summary>
/// Raised with no data when the animator signals the intro fridge swipe.
/// </summary>
public class ChloeSwipeFridgeEvent : ZGameEvent
	{
	}

public class Puzzle_Character_Chloe : MonoBehaviour
	{
	public Transform m_GrabbedTileAttachGameObject;
	public GameObject m_AnimatedTilePrefab;
	public string m_MovieMaterialIdentifier = "Chloe";
	public GameObject m_ChloeGameObjectRef;
	public string m_ChloeDefaultSortingLayerName;
	public string m_ChloeOutOfMovesSortingLayerName;
	/// <summary>
	/// Cap on the Tiles_Cleared triggers this component sends; the count is never reset here.
	/// </summary>
	public int m_MaxGrabTilesOccurance = 2;
	private Puzzle_Character m_PuzzleCharacter;
	private GameObject m_GrabbedTileParent;
	private GameObject m_GrabbedTile;

	private MeshRenderer m_ChloeMesh;
	private int m_TilesGrabbedCount = 0;

	private ZEventBank m_EventBank;

	public void Start()
		{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		// From now on every Trigger on the base component passes through OnAnimationTriggered.
		m_PuzzleCharacter.onAnimationTriggeredCallback += OnAnimationTriggered;
		m_PuzzleCharacter.SetObjectiveBasedAchievementTypes(AchievementInfo.AchievementType.ChloeCakeLow, AchievementInfo.AchievementType.ChloeCakeMed);

		if(m_ChloeGameObjectRef != null)
			{
			m_ChloeMesh = m_ChloeGameObjectRef.GetComponentInChildren<MeshRenderer>();
			}
		}

	public void OnSwipeFridgeIntroEvent()
		{
		ZEventSystem.Raise(new ChloeSwipeFridgeEvent());
		}

	public void OnGrabTile()
		{
		if(m_GrabbedTileAttachGameObject != null)
			{
			// The parent is built once from the prefab and afterwards only reactivated, since
			// DestroyGrabbedTile hides it instead of destroying it.
			if(m_GrabbedTileParent == null)
				{
				m_GrabbedTileParent = Prefabber.Build(m_AnimatedTilePrefab, m_GrabbedTileAttachGameObject.gameObject.transform, true);
				}
			else
				{
				m_GrabbedTileParent.SetActive(true);
				}

			float fScale = Puzzle.get.fPuzzleScale;
			PuzzleLevelData data = Puzzle.get.puzzleLevelData;
			PieceSetData setData = data.GetPieceSetData();
			// Integer Random.Range excludes the max, so the index stays within the piece set.
			int nRand = Random.Range(0, setData.prefabs.Count);
			PuzzlePiece prefabPiece = setData.prefabs.ElementAt(nRand);
			GameObject prefab = prefabPiece.prefab;

			// Pooled instance that goes back through ObjectPoolController.Destroy in
			// DestroyGrabbedTile; it is scaled to match the board and centred on the parent.
			m_GrabbedTile = ObjectPoolController.Instantiate(prefab, Vector3.zero, m_GrabbedTileAttachGameObject.transform.rotation);
			m_GrabbedTile.transform.localScale = new Vector3(fScale, fScale, fScale);
			m_GrabbedTile.transform.SetParent(m_GrabbedTileParent.transform);
			m_GrabbedTile.transform.localPosition = Vector3.zero;

			// Uses the base component's AbovePuzzle entry so the tile draws over the board.
			m_PuzzleCharacter.SetSortingState(m_GrabbedTileParent, Puzzle_Character.CharacterSortingStates.AbovePuzzle);

			//lastly, set the gameobject's renderers to the special layer
			AIUtils.SetLayerRecursive(m_GrabbedTileParent,this.gameObject.layer);
			}
		}

	public void OnDestroyGrabbedTile()
		{
		DestroyGrabbedTile();
		}

	public void OnEnable()
		{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<InGameFeedbackEvent>(new ZEventSystem.EventDelegate<InGameFeedbackEvent>(OnInGameFeedbackEvent)),
			ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(new ZEventSystem.EventDelegate<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent))
			);
		}

	public void OnDisable()
		{
		m_EventBank.RemoveAll();
		}

	private void OnInGameFeedbackEvent(InGameFeedbackEvent e)
		{
		// The count rises even when OnAnimationTriggered vetoes the trigger, so with the default
		// of 2, two High feedbacks use up the allowance either way.
		if(m_TilesGrabbedCount < m_MaxGrabTilesOccurance && e.PuzzleFeedbackType == CascadeFeedbackController.FeedbackType.High && !ObjectiveManager.get.IsComplete)
			{
			m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.Tiles_Cleared);
			m_TilesGrabbedCount++;
			}
		}

	private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
		{
		switch(e.m_StateEvent)
			{
			case MecanimTracker.StateEvents.IntroFridgeSwipe:
			{
			OnSwipeFridgeIntroEvent();
			break;
			}
			case MecanimTracker.StateEvents.GrabTile:
			{
			OnGrabTile();
			break;
			}
			case MecanimTracker.StateEvents.DestroyTile:
			{
			OnDestroyGrabbedTile();
			break;
			}
			case MecanimTracker.StateEvents.OutOfMovesStart:
			{
			// Needs m_ChloeGameObjectRef to have had a MeshRenderer, since Start sets m_ChloeMesh
			// only then.
			m_ChloeMesh.sortingLayerName = m_ChloeOutOfMovesSortingLayerName;
			break;
			}
			case MecanimTracker.StateEvents.MovesPurchasedEnd:
			{
			m_ChloeMesh.sortingLayerName = m_ChloeDefaultSortingLayerName;
			break;
			}
			case MecanimTracker.StateEvents.ChloeStartEat:
			{
			OnStartEat();
			break;
			}
			}
		}

	private void OnStartEat()
		{
		BoardReveal.StartEat();
		}

	/// <summary>
	/// Runs for every trigger of the base component. It raises a speed breakout when a new state
	/// arrives while the tiles-cleared animation is playing, or when the execute action arrives
	/// while already ready. It returns false whenever pending moves will complete the active
	/// objectives, except for Move_Bonus and PrepForWinFlow, so at that point a Tiles_Cleared or
	/// Lose trigger is dropped while the win flow still animates.
	/// </summary>
	private bool OnAnimationTriggered(Puzzle_Character.StateTypes state)
		{
		if((state != Puzzle_Character.StateTypes.Tiles_Cleared && m_PuzzleCharacter.GetAnimatorBool("InTilesCleared")) ||
		   (state == Puzzle_Character.StateTypes.Objective_ExecuteAction && m_PuzzleCharacter.IsObjectiveProgessReady()))
			{
			ZEventSystem.Raise(new TriggerMovieFromState.TriggerSpeedBreakout(m_MovieMaterialIdentifier));
			}

		//disable addition Tiles Cleared Events if a combo is about to trigger an Objective Complete event.
		//Don't cancel Move Bonus, though.
		return !ObjectiveManager.get.WillCompleteActiveObjectivesAfterPending() || state == Puzzle_Character.StateTypes.Move_Bonus || state == Puzzle_Character.StateTypes.PrepForWinFlow;
		}

	private void DestroyGrabbedTile()
		{
		// The tile goes back to the pool, while the parent is only hidden so the next OnGrabTile
		// can reuse it.
		if(m_GrabbedTile != null)
			{
			ObjectPoolController.Destroy(m_GrabbedTile);
			m_GrabbedTile = null;
			}

		if(m_GrabbedTileParent != null)
			{
			m_GrabbedTileParent.SetActive(false);
			}
		}
	}

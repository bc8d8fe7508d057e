/*
 * Shows a reward over a rectangle of board cells, reveals it once every covered cell has no
 * blocker or jelly, then flies it to a target and collects it. Setup sizes and places the display
 * quad and records each covered spot with a cleared flag. BoardSpotUpdated refreshes those flags,
 * and UpdateRevealStatus raises RevealEvent once all are clear. Collect registers the instance in
 * the shared static list and runs the pop-out and fly animation. The static methods step every
 * registered reveal through collect, eat and finish together, and the shared s_WaitForCharacter
 * flag decides whether a reveal waits for the character or finishes at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.logging;
using Assets.Pets.Scripts;
using leash.core.subsystems;
using UnityEngine;

[ExecuteInEditMode]
public class BoardReveal : MonoBehaviour
{
	/// <summary>
	/// Reveals that have begun collection; Collect adds entries and OnCollectFinished or OnDestroy
	/// removes them. Static loops that can reach OnCollectFinished walk it backwards so that
	/// removal does not skip the next entry.
	/// </summary>
	public static List<BoardReveal> m_EventReciever = new List<BoardReveal>();

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "BoardReveal");

	public Puzzle_Character Character
	{
		get; private set;
	}

	/// <summary>
	/// Non-negative values are used as indexes into m_JellyRevealSprites by UpdateBoardJelly.
	/// </summary>
	public enum RevealObjectType
	{
		Invalid = -1,
		Cake = 0,
		Carrot = 1,
		Toy = 2,
		Bone = 3,
		Vent = 4
	}

	public enum Type
	{
		Bone_1x1 = 0,
		Cake_2x1 = 1,
		Toy_1x1 = 2,
		UNUSED2 = 3,
		UNUSED3 = 4,
		UNUSED4 = 5,
		Cake_4x2 = 6,
		Cake_6x3 = 7,
		Carrot_2x1 = 8,
		Carrot_3x2 = 9,
		Carrot_6x4 = 10,
		Vent_1x1 = 11
	}

	[Header("Shared Reveal Needs")]
	public GameObject m_DisplayQuad;
	public GameObject m_RevealSprite;
	public GameObject m_RevealFX;
	public GameObject m_AnimateToTargetCompleteFX;
	public GameObject m_WhileAnimatingVFX;
	/// <summary>
	/// Seconds waited in RevealAndGetReadyToCollect before the reveal sprite replaces the quad.
	/// </summary>
	public float m_RevealPopOutDelay = .5f;
	public RevealObjectType m_RevealObjectType = RevealObjectType.Cake;
	public AnimateToTargetEvent.eAnimType m_MainMotionAnimationController;
	public Color m_ScoreTextColor;

	[Header("Cake Specific")]
	public AnimateToTargetEvent.eAnimType m_SecondaryAnimationController;
	public GameObject m_WaitForEatVFX;
	public GameObject m_FullCakeReveal;
	/// <summary>
	/// Animator bool parameter: set true while waiting to be eaten, cleared by
	/// PlaySecondaryAnimation.
	/// </summary>
	public string m_WaitForEatBool;

	private ZEventBank m_EventBank;
	/// <summary>
	/// Set once the main fly animation has arrived; StartCollect acts only on reveals with this
	/// flag.
	/// </summary>
	private bool m_ReadyToCollect;
	/// <summary>
	/// Set when collection starts; FinishCollect, StartEat and MarkCakeForEating act only on
	/// reveals with this flag.
	/// </summary>
	private bool m_CollectCanFinish;
	private int m_CellCountWidth;
	private int m_CellCountHeight;
	private int m_ScoreValue;

	private Dictionary<CRPair, BoardSpotInfo> m_BoardSpotInfoDictionary;

	private ObjectiveTracker m_ObjectiveTracker;

	private List<Mesh> m_Meshes;

	public class RevealEvent : ZGameEvent
	{
		public RevealEvent(BoardReveal boardReveal)
		{
			RevealedItem = boardReveal;
		}

		public BoardReveal RevealedItem
		{
			get; private set;
		}
	}


	public class CollectEvent : ZGameEvent
	{
		public CollectEvent(BoardReveal boardReveal)
		{
			CollectItem = boardReveal;
		}

		public BoardReveal CollectItem
		{
			get; private set;
		}
	}

	public class GetReadyEvent : ZGameEvent
	{
		public GetReadyEvent(BoardReveal boardReveal)
		{
			ReadyItem = boardReveal;
		}

		public BoardReveal ReadyItem
		{
			get; private set;
		}
	}

	public class FinalCakeEatEvent : ZGameEvent
	{
		public FinalCakeEatEvent()
		{
		}
	}

	public class FinalCakeAppearedEvent : ZGameEvent
	{
		public FinalCakeAppearedEvent()
		{
		}
	}

	public class CollectFinishedEvent : ZGameEvent
	{
		public CollectFinishedEvent()
		{
		}
	}

	/// <summary>
	/// Latches the one-time reveal so later cell updates can no longer change cleared flags.
	/// </summary>
	private bool m_Revealed;
	private Animator m_WaitForEatController;
	/// <summary>
	/// True only when the reveal happened while waiting for the character with all objectives
	/// already complete.
	/// </summary>
	private bool m_IsFinalCake;
	private bool m_IsCakeMarkedEat;
	/// <summary>
	/// Shared by every instance and set by BoardRevealManager through SetWaitingForCharacter.
	/// </summary>
	private static bool s_WaitForCharacter;

	void Awake()
	{
		m_Revealed = false;
	}

	void Start()
	{
		m_ObjectiveTracker = gameObject.GetComponent<ObjectiveTracker>();
		m_Meshes = new List<Mesh>();
	}

	void OnDestroy()
	{
		// Dropping out of the static list keeps the static loops from touching a destroyed reveal.
		m_EventReciever.Remove(this);

		if (m_EventBank != null)
		{
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}

		if (m_Meshes != null)
		{
			foreach (Mesh mesh in m_Meshes)
			{
				Destroy(mesh);
			}
		}
	}

	/// <summary>
	/// Width and height arrive in board space, already swapped when rotate is set. The prefab's own
	/// size is recovered by swapping back; for example, a 3x2 reveal passed as 2x3 with rotate is
	/// checked as 3 wide and 2 high against the 6x4 shader limit.
	/// </summary>
	public void Setup(CRPair topLeftAlignment, int cellCountWidth, int cellCountHeight, bool rotate, bool killPiecesWhenPlaced)
	{
		m_EventBank = new ZEventBank();
		BoardSpot boardSpot = Puzzle.get.GetBoardSpot(topLeftAlignment);
		if (boardSpot == null)
		{
			s_Log.Assert(false, "Setup", "Board Reveal's top left alignment spot does not exist: {0}", topLeftAlignment.print);
			return;
		}

		int localSpaceCellCountWidth = cellCountWidth;
		int localSpaceCellCountHeight = cellCountHeight;
		if (rotate)
		{
			localSpaceCellCountWidth = cellCountHeight;
			localSpaceCellCountHeight = cellCountWidth;
		}

		s_Log.Assert(localSpaceCellCountWidth <= 6, "Setup", "Board Reveal's width too large, shader change required");
		s_Log.Assert(localSpaceCellCountHeight <= 4, "Setup", "Board Reveal's height too large, shader change required");

		m_CellCountHeight = localSpaceCellCountHeight;
		m_CellCountWidth = localSpaceCellCountWidth;

		if (killPiecesWhenPlaced)
		{
			// Lock-wall reveals give a flat reward; otherwise each cell pays, so a 3x2 reveal
			// scores six times the per-cell reward.
			m_ScoreValue = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_LockWallRevealReward;
		}
		else
		{
			m_ScoreValue = Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_RevealPerCellReward * (m_CellCountHeight * m_CellCountWidth);
		}

		SpriteRenderer quadSpriteRenderer = m_DisplayQuad.GetComponent<SpriteRenderer>();

		int writtenCellCountWidth = cellCountWidth;
		int writtenCellCountHeight = cellCountHeight;
		if (rotate)
		{
			writtenCellCountWidth = cellCountHeight;
			writtenCellCountHeight = cellCountWidth;
		}

		FitSpriteToPuzzleGridSpace.PerformScaleFit(quadSpriteRenderer, FitSpriteToPuzzleGridSpace.FitMethod.LargestDim,
			writtenCellCountWidth, writtenCellCountHeight, 1f);

		Bounds quadBounds = quadSpriteRenderer.sprite.bounds;
		float localWidth = quadBounds.size.x;
		float localHeight = quadBounds.size.y;
		// A quad already turned a quarter turn in the prefab has its sprite bounds swapped so that
		// width and height match the screen.
		float absRotation = Mathf.Abs(quadSpriteRenderer.transform.localRotation.eulerAngles.z);
		if (Mathf.Approximately(absRotation, 90f) || Mathf.Approximately(absRotation, 270f))
		{
			float temp = localHeight;
			localHeight = localWidth;
			localWidth = temp;
		}

		Vector3 lossyScale = m_DisplayQuad.transform.lossyScale;
		float scaledWidth = localWidth * lossyScale.x;
		float scaledHeight = localHeight * lossyScale.y;

		// The extra -90 degree turn about z lays the prefab-shaped quad onto the board-space
		// rectangle, so the scaled sizes swap to match.
		if (rotate)
		{
			m_DisplayQuad.transform.localRotation *= Quaternion.AngleAxis(-90.0f, new Vector3(0.0f, 0.0f, 1.0f));
			float swapValue = scaledHeight;
			scaledHeight = scaledWidth;
			scaledWidth = swapValue;
		}

		Vector3 localPosition = boardSpot.localPosition;
		Vector3 spacing = Puzzle.get.m_PieceSpacing * Puzzle.get.fPuzzleScale;
		// Shifts from the anchor spot by half the scaled size less half a cell spacing on each
		// axis; for example, a scaled width of 2.0 with spacing 1.0 moves it 0.5 on x.
		localPosition.x -= (scaledWidth - spacing.x) * .5f;
		localPosition.y -= (scaledHeight - spacing.y) * .5f;
		gameObject.transform.localPosition = localPosition;

		m_BoardSpotInfoDictionary = new Dictionary<CRPair, BoardSpotInfo>();

		// Walks the board-space rectangle from the top-left cell, with i over columns and j over
		// rows.
		for (int i = 0; i < cellCountWidth; i++)
		{
			for (int j = 0; j < cellCountHeight; j++)
			{
				CRPair nextCoordinate = new CRPair(topLeftAlignment.col + i, topLeftAlignment.row + j);
				AddCareAboutCell(nextCoordinate);

				// Any piece already under the reveal is killed silently as burned.
				if (killPiecesWhenPlaced)
				{
					BoardSpot spot = Puzzle.get.GetBoardSpot(nextCoordinate);
					if (spot != null && spot.puzzlePiece != null)
					{
						PuzzlePiece piece = spot.puzzlePiece;
						piece.m_DieMode = PuzzlePiece.eDieModes.silent;
						piece.Die(PuzzlePieceDestroyed.types.burned);
					}
				}
			}
		}
	}

	/// <summary>
	/// Skips coordinates already recorded and those with no board spot, so cells off the board
	/// never hold back the reveal.
	/// </summary>
	private void AddCareAboutCell(CRPair cellCoordinate)
	{
		if (m_BoardSpotInfoDictionary.ContainsKey(cellCoordinate))
		{
			return;
		}

		BoardSpot spot = Puzzle.get.GetBoardSpot(cellCoordinate);
		if (spot == null)
		{
			return;
		}

		// Hands this reveal to the spot so the spot can refer back to it.
		spot.TempSetBoardReveal(this);

		BoardSpotInfo newInfo = new BoardSpotInfo();
		newInfo.m_BoardSpot = spot;
		newInfo.m_Cleared = IsClearedForReveal(spot);
		UpdateBoardJelly(spot);

		m_BoardSpotInfoDictionary.Add(cellCoordinate, newInfo);
	}

	/// <summary>
	/// Swaps a jelly spot's sprite for the one indexed by this reveal's object type.
	/// </summary>
	private void UpdateBoardJelly(BoardSpot boardSpot)
	{
		if (boardSpot.m_Jelly == 1 && boardSpot.m_goJelly != null)
		{
			//Lame, but this is how we do it for every other piece in the blueprints
			// and we need the sprite for the reveal too
			SpriteRenderer sprite = boardSpot.m_goJelly.GetComponentInChildren<SpriteRenderer>();
			Sprite revealSprite = Puzzle.get.puzzleLevelGameRes.m_JellyRevealSprites[(int)m_RevealObjectType];
			sprite.sprite = revealSprite;
		}
	}

	/// <summary>
	/// A cell counts as cleared only when it has neither a blocker nor jelly.
	/// </summary>
	private bool IsClearedForReveal(BoardSpot boardSpot)
	{
		//Lockwall counts as a blocker
		if (boardSpot.hasBlocker || boardSpot.hasJelly)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Refreshes the jelly sprite even for spots this reveal doesn't cover. The cleared flag can go
	/// back to false, but only a newly cleared cell triggers the full check.
	/// </summary>
	public void BoardSpotUpdated(BoardSpot boardSpot)
	{
		BoardSpotInfo myInfo = GetInfo(boardSpot.coordinates);
		UpdateBoardJelly(boardSpot);
		if (myInfo != null && !m_Revealed)
		{
			myInfo.m_Cleared = IsClearedForReveal(boardSpot);
			if (myInfo.m_Cleared)
			{
				UpdateRevealStatus();
			}
		}
	}

	private void UpdateRevealStatus()
	{
		if (m_Revealed)
		{
			return;
		}

		// Every recorded cell must be cleared; an empty dictionary therefore counts as all clear.
		bool allClear = true;
		foreach (KeyValuePair<CRPair, BoardSpotInfo> keyVal in m_BoardSpotInfoDictionary)
		{
			if (!keyVal.Value.m_Cleared)
			{
				allClear = false;
			}
		}

		if (allClear)
		{
			// The latch is set before anything else runs, so the objective update, score pop and
			// RevealEvent happen only once.
			m_Revealed = true;
			m_ObjectiveTracker.PreDestroy(PuzzlePieceDestroyed.types.normal, null);
			m_ObjectiveTracker.ManuallyCollect(false);

			bool isFinalObjective = ObjectiveManager.get.IsComplete;
			if (s_WaitForCharacter)
			{
				if (isFinalObjective)
				{
					m_IsFinalCake = true;
				}
			}

			Puzzle.get.PlayScorePopForBoardReveal(this, m_ScoreValue);

			// BoardRevealManager listens for this event, queues the reveal and starts Collect.
			ZEventSystem.Raise(new RevealEvent(this));
		}
	}

	public BoardSpotInfo GetInfo(CRPair coord)
	{
		BoardSpotInfo info = null;
		if (m_BoardSpotInfoDictionary != null)
		{
			m_BoardSpotInfoDictionary.TryGetValue(coord, out info);
		}
		return info;
	}

	public IEnumerator Collect(Puzzle_Character character)
	{
		Character = character;
		// Registered even when the character is null, in which case no animation runs.
		m_EventReciever.Add(this);
		if (Character != null)
		{
			yield return StartCoroutine(RevealAndGetReadyToCollect());
		}
	}

	public IEnumerator RevealAndGetReadyToCollect()
	{
		yield return new WaitForSeconds(m_RevealPopOutDelay);

		SetUpSpriteRendererForAnimation();

		// Registered before the fly animation starts so the completion event cannot be missed.
		m_EventBank.Add(ZEventBank.Listener<AnimateToTargetCompleteEvent>(OnMainControllerAnimateToTargetComplete));

		Transform animateToTransform = null;
		// Flies to the character's wait location when it has one, otherwise to the HUD target for
		// board reveals.
		if (Character.m_ObjectiveProgressInfo.m_WaitLocation == null)
		{
			animateToTransform = UIGameHUD.get.GetFlyTarget(Objective.Types.BoardRevealAny);
		}
		else
		{
			animateToTransform = Character.m_ObjectiveProgressInfo.m_WaitLocation.transform;
		}

		if (m_WhileAnimatingVFX != null)
		{
			GameObject effectToAttach = Prefabber.Build(m_WhileAnimatingVFX, gameObject.transform, false);
			effectToAttach.transform.parent = gameObject.transform;
		}

		leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_item_wall_collect", SFXFlags.None);

		var uiGlobal = leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();

		yield return StartCoroutine(uiGlobal.crAnimateToTarget(new AnimateToTargetEvent(gameObject, gameObject.transform, animateToTransform,
			Puzzle.get.transform, m_MainMotionAnimationController, false, true, false)));
	}

	private void SetUpSpriteRendererForAnimation()
	{
		m_DisplayQuad.SetActive(false);

		// The full-cake object, with its FinalCakeAppearedEvent, is used only for the final cake
		// while waiting for the character; every other case shows the reveal sprite.
		if (s_WaitForCharacter && m_IsFinalCake && m_FullCakeReveal != null)
		{
			m_FullCakeReveal.SetActive(true);
			ZEventSystem.Raise(new FinalCakeAppearedEvent());
		}
		else
		{
			m_RevealSprite.SetActive(true);
		}

		if (m_RevealFX != null)
		{
			Prefabber.Build(m_RevealFX, gameObject.transform, false);
		}
	}

	private void OnMainControllerAnimateToTargetComplete(AnimateToTargetCompleteEvent e)
	{
		// The listener hears every animate-to-target completion, so only events for this object
		// are handled.
		if (e.prop == gameObject)
		{
			if (m_AnimateToTargetCompleteFX != null)
			{
				Prefabber.Build(m_AnimateToTargetCompleteFX, e.tEnd, false);
			}
			// Removed so that any later completion for this object does not run the preparation a
			// second time.
			m_EventBank.Remove(ZEventBank.Listener<AnimateToTargetCompleteEvent>(OnMainControllerAnimateToTargetComplete));
			PrepareRevealPieceForCollection();
		}
	}

	/* After the reveal piece has animated to its target the goals are most likely done but ony after the next board cycle will these adjustments be accounted for */
	private void PrepareRevealPieceForCollection()
	{
		ObjectiveManager.get.UpdateHud();
		m_ReadyToCollect = true;
		Puzzle.get.progressEvent.AdjustScore(m_ScoreValue);

		// When waiting for a character that is not ready, the reveal either signals GetReady
		// (moves left), finishes at once (no moves), or, as the final cake with objectives
		// complete, force-finishes the other reveals. It then plays its wait-for-eat animation and
		// effect.
		if (!Character.IsObjectiveProgessReady() && s_WaitForCharacter)
		{
			bool finalObjectiveComplete = ObjectiveManager.get.IsComplete;
			if (!finalObjectiveComplete)
			{
				bool hasMorePossibleMoves = Puzzle.get.movesEvent.movesLeft > 0;
				if (hasMorePossibleMoves)
				{
					ZEventSystem.Raise(new GetReadyEvent(this));
				}
				else
				{
					OnCollectFinished();
				}
			}
			else if (m_IsFinalCake)
			{
				ForceFinishCollect();
			}

			m_WaitForEatController = m_RevealSprite.GetComponent<Animator>();
			if (m_WaitForEatController != null)
			{
				m_WaitForEatController.SetBool(m_WaitForEatBool, true);
			}

			if (m_WaitForEatVFX != null)
			{
				Prefabber.Build(m_WaitForEatVFX, gameObject.transform, false);
			}
		}
		else
		{
			// Otherwise collection starts now; without a character to wait for, the reveal is also
			// destroyed immediately.
			m_CollectCanFinish = true;
			OnCollectStarted();

			if (!s_WaitForCharacter)
			{
				OnCollectFinished();
			}
		}
	}

	public void PlaySecondaryAnimation()
	{
		// Marking the cake as eaten makes ForceFinishCollect leave it alone.
		m_IsCakeMarkedEat = true;
		if (m_WaitForEatController != null)
		{
			m_WaitForEatController.SetBool(m_WaitForEatBool, false);
		}

		var uiGlobal = leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();

		// This animation is started but not awaited.
		StartCoroutine(uiGlobal.crAnimateToTarget(new AnimateToTargetEvent(gameObject, gameObject.transform, Character.m_ObjectiveProgressInfo.m_EatLocation.transform,
			Puzzle.get.transform, m_SecondaryAnimationController, false, true, false)));
	}

	public static void StartCollect()
	{
		for (int i = 0; i < m_EventReciever.Count; ++i)
		{
			BoardReveal br = m_EventReciever[i];
			if (br.m_ReadyToCollect)
			{
				br.m_CollectCanFinish = true;
				br.OnCollectStarted();
			}
		}
	}

	public static void FinishFinalCake()
	{
		for (int i = m_EventReciever.Count - 1; i > -1; --i)
		{
			BoardReveal br = m_EventReciever[i];
			if (br.m_IsFinalCake)
			{
				br.OnCollectFinished();
			}
		}
	}

	public static void StartEat()
	{
		for (int i = 0; i < m_EventReciever.Count; ++i)
		{
			BoardReveal br = m_EventReciever[i];
			if (br.m_CollectCanFinish && !br.m_IsFinalCake)
			{
				br.PlaySecondaryAnimation();
			}
		}
	}

	public static void MarkCakeForEating()
	{
		for (int i = 0; i < m_EventReciever.Count; ++i)
		{
			BoardReveal br = m_EventReciever[i];
			if (br.m_CollectCanFinish && !br.m_IsFinalCake)
			{
				br.m_IsCakeMarkedEat = true;
			}
		}
	}

	public void OnCollectStarted()
	{
		ZEventSystem.Raise(new CollectEvent(this));
	}

	public static void FinishCollect()
	{
		for (int i = m_EventReciever.Count - 1; i > -1; --i)
		{
			BoardReveal br = m_EventReciever[i];
			if (br.m_CollectCanFinish && !br.m_IsFinalCake)
			{
				br.OnCollectFinished();
			}
		}
	}

	public static void ForceFinishCollect()
	{
		for (int i = m_EventReciever.Count - 1; i > -1; --i)
		{
			BoardReveal br = m_EventReciever[i];
			if (br.m_IsFinalCake)
			{
				continue;
			}

			if (br.m_IsCakeMarkedEat)
			{
				continue;
			}

			br.OnCollectFinished();
		}
	}

	public static void CollectFinalCake()
	{
		for (int i = m_EventReciever.Count - 1; i > -1; --i)
		{
			BoardReveal br = m_EventReciever[i];
			if (br.m_IsFinalCake)
			{
				br.OnCollectFinished();
			}
		}
	}

	public static void SetWaitingForCharacter(bool waitingForCharacter)
	{
		s_WaitForCharacter = waitingForCharacter;
	}

	public void OnCollectFinished()
	{
		m_EventReciever.Remove(this);
		ZDestroy.Destroy(gameObject, 0f, ZDestroy.Flags.Default);
	}

	public void LerpToIdentity(float lerpTime)
	{
		StartCoroutine(RunLerpToIdentity(lerpTime));
	}

	/// <summary>
	/// Waits one frame, then eases out quadratically, r -&gt; 1 - (1 - r)^2; at half the time the
	/// transform has covered 75% of the way. A NaN ratio counts as done, and Equals, unlike ==,
	/// matches NaN. The last lines snap exactly to the target after the 1e-5 tolerance ends the
	/// loop.
	/// </summary>
	private IEnumerator RunLerpToIdentity(float lerpTime)
	{
		yield return null;

		Vector3 startVector = gameObject.transform.localPosition;
		Vector3 targetVector = Vector3.zero;

		Quaternion startQuat = gameObject.transform.localRotation;
		Quaternion targetQuat = Quaternion.identity;

		float startTime = Time.time;
		while (true)
		{
			float ratio = AIUtils.Ratio(Time.time, startTime, (startTime + lerpTime));
			if (ratio.Equals(float.NaN) || ratio > 1)
			{
				ratio = 1f;
			}

			ratio = 1 - ratio;
			ratio *= ratio;
			ratio = 1 - ratio;

			gameObject.transform.localPosition = Vector3.Lerp(startVector, targetVector, ratio);
			gameObject.transform.localRotation = Quaternion.Slerp(startQuat, targetQuat, ratio);

			if ((ratio + 1e-05f) >= 1)
			{
				break;
			}

			yield return null;
		}

		gameObject.transform.localPosition = targetVector;
		gameObject.transform.localRotation = targetQuat;
	}

	/// <summary>
	/// Per-cell record: the board spot and whether it currently allows the reveal.
	/// </summary>
	public class BoardSpotInfo
	{
		public BoardSpot m_BoardSpot;
		public bool m_Cleared;
	}
}

/*
 * Runs the event map scene. Start swaps in the map's own camera, spawns the UI manager and HUD,
 * and builds one hidden node per event level. It then picks how to enter: game over when no
 * carrots are still needed, otherwise the system's entry type. Default entry plays the intro
 * animation with input disabled, while the other entries draw the ribbon and place all nodes at
 * once. After that, animator state events and the wipe-done event drive the reward chest, the
 * spark coroutines that travel down the spline revealing, unlocking or relocking nodes, and the
 * reward doobers, ending in a one-time FTUE popup. Node i sits on the spline at t = i / (node
 * count - 1), and m_NextNodeToShow with m_NextNodeT is a shared cursor that these steps walk from
 * the top node down.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;
using leash.game.localization;
using Assets.Pets.Scripts;

public class OrangeThroneMap : MonoBehaviour, IMapRewardBuilder
{
	public Animator m_Animator;
	public GameObject m_RibbonRoot;
	public Transform m_UIRoot;
	public Transform[] m_SplinePoints;
	public Material m_RibbonMaterial;
	public float m_RibbonSpacing;
	public float m_RibbonWidth;
	public float m_RibbonUVMultiplier;
	public Color m_RibbonLockedColor;
	public Color m_RibbonUnlockedColor;
	public float m_RibbonBrightenTime;
	public float m_AppearSpeed;
	public float m_SparkTravelSpeed;
	public AnimationCurve m_JiggleAnimation;
	public float m_JiggleTime;
	public GameObject m_SplineVFX;
	public GameObject m_MapNodePrefab;
	public UIManager m_UIManagerPrefab;
	public GameObject m_HudPrefab;

	public Transform m_TreasureChestTransform;
	public Camera m_Camera;
	
	private readonly int IntroHash = Animator.StringToHash("Intro");
	private readonly int StartSlamHash = Animator.StringToHash("ObjectProgress");
	
	/// <summary>
	/// Vertical offset given to every FTUE popup this map raises.
	/// </summary>
	public const float kFTUEOffsetY = -400f;

	private SplineMesh m_RibbonMesh = new SplineMesh();
	private List<MapNode> m_Nodes = new List<MapNode>();

	private ZEventBank m_EventBank;

	/// <summary>
	/// Set once in Start from the event level count; every node-to-t conversion divides by this
	/// minus one.
	/// </summary>
	private int m_NodeCount;
	/// <summary>
	/// Index of the last node whose state was unlocked when built; stays 0 when none is.
	/// </summary>
	private int m_HighestUnlockedNode;

	/// <summary>
	/// Cursor to the node to reveal or change next, moving downward; below zero means none are
	/// left.
	/// </summary>
	private int m_NextNodeToShow;
	/// <summary>
	/// Spline t of the node at the cursor, e.g. with 5 nodes, node 3 sits at 3 × 0.25 = 0.75.
	/// </summary>
	private float m_NextNodeT;
	
	private GameObject m_InstantiatedHUD;
	private UIManager m_InstantiatedUIManager;

	private MapEntryType m_EntryType;

	public static OrangeThroneMap Instance;
	private Camera m_MainCamera;

	private GameObject m_TreasureChest;
	
	/// <summary>
	/// Only stored and returned here; nothing else in this class reads it.
	/// </summary>
	private bool m_NodesClickable = true;
	
	void Start()
	{
		Instance = this;

		m_MainCamera = Camera.main;
		// The map renders through m_Camera instead; OnDestroy turns the main camera back on.
		m_MainCamera.gameObject.SetActive(false);

		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		uiGlobal.HUDCanvas.worldCamera = m_Camera;
		
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();		
		orangeThroneSystem.OnEventMapRequested();
		
		m_InstantiatedUIManager = Object.Instantiate<UIManager>(m_UIManagerPrefab);
		m_InstantiatedHUD = UIPrefabber.Build(m_HudPrefab, (GameObject)null);
		
		orangeThroneSystem.BuildOrangeThroneLevels();
		orangeThroneSystem.RebuildAllMetadata();
		
		List<LevelRuntime> levels = orangeThroneSystem.EventLevels;
		m_NodeCount = levels.Count;
		// Nodes start inactive and are shown later by ShowNextNode, highest index first.
		for ( int i = 0; i < m_NodeCount; i++ )
		{
			AddNode(m_MapNodePrefab, i, levels[i]);
		}
		
		//Check for game over, If Orange Throne has no more carrots left then don't animate the nodes into place
		if (orangeThroneSystem.GetRemainingCarrotsNeededToCompleteEvent() <= 0)
		{
			m_EntryType = MapEntryType.GameOver;	
		}
		else
		{
			m_EntryType = orangeThroneSystem.CurrentMapEntryType;
		}
		
		// Default entry waits for the animator's StartVFX event to draw the ribbon and reveal
		// nodes; input stays off until AnimateVFXDownSpline raises EnableInputEvent.
		if (m_EntryType == MapEntryType.Default)
		{
			if (m_Animator != null)
			{
				m_Animator.SetTrigger(IntroHash);
			}
			ZEventSystem.Raise(new DisableInputEvent());
		}
		else if (m_EntryType == MapEntryType.OnWin || m_EntryType == MapEntryType.OnLose)
		{
			// Win and lose entries show the full map right away; only the changed nodes animate
			// later.
			BuildRibbonMesh();
			PlaceNodes(NodeStartState.Showing);
		}
		else if (m_EntryType == MapEntryType.GameOver)
		{
			if (m_Animator != null)
			{
				m_Animator.SetTrigger("GameOver");
			}
			BuildRibbonMesh();
			PlaceNodes(NodeStartState.Showing);
		}
	}

	protected virtual void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent),
			ZEventBank.Listener<WipeDoneEvent>(OnWipeDoneEvent)
			);
	}
	public void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	/// <summary>
	/// Undoes Start: notifies the system, destroys the spawned UI manager and HUD, and turns the
	/// main camera back on.
	/// </summary>
	private void OnDestroy()
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		if (orangeThroneSystem != null)
			orangeThroneSystem.OnEventMapExit();
		
		if (m_InstantiatedUIManager != null)
		{
			ZDestroy.Destroy(m_InstantiatedUIManager.gameObject);
		}

		if (m_InstantiatedHUD != null)
		{
			ZDestroy.Destroy(m_InstantiatedHUD);
			m_InstantiatedHUD = null;
		}
		
		if (m_MainCamera != null && m_MainCamera.gameObject != null)
		{
			m_MainCamera.gameObject.SetActive(true);
		}
		
	}

	private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		switch (e.m_StateEvent)
		{
			case MecanimTracker.StateEvents.AnimationStart:
			// Both events dismiss the screen wipe. The chest is built here only if none exists
			// yet, since StartVFX builds one as well.
			case MecanimTracker.StateEvents.IntroReady:
			{
				ZEventSystem.Raise(new DismissScreenWipe());
				IOrangeThroneSystem sys = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
				
				//Build the reward chest on a loss, on game over, or when the win completed every level.
				if (m_EntryType == MapEntryType.OnLose || (m_EntryType == MapEntryType.OnWin && sys.LevelsCompleted == sys.EventLevels.Count) || m_EntryType == MapEntryType.GameOver)
				{
					if (m_TreasureChest == null)
					{
						// Clamps to the last tier, e.g. 3 tiers with 5 collected gives index 2.
						BuildMapReward(Mathf.Min(orangeThroneSystem.GetRewardTierCount() - 1, orangeThroneSystem.RewardTiersCollected));
					}
				}
			}  break;

			case MecanimTracker.StateEvents.AnimationFinish:
			{
				if (m_EntryType == MapEntryType.OnWin)
				{
					// A win goes on to the ObjectProgress animation; a loss starts the spark that
					// relocks nodes back to the first.
					this.m_Animator.SetTrigger(StartSlamHash);
				}
				else if (m_EntryType == MapEntryType.OnLose)
				{
					StartCoroutine(AnimateFailureVFX());
				}
					
			} break;
			
			case MecanimTracker.StateEvents.StartVFX:
			{
				// Always rebuilds the chest, since BuildMapReward destroys any earlier one first.
				BuildMapReward(Mathf.Min(orangeThroneSystem.GetRewardTierCount() - 1, orangeThroneSystem.RewardTiersCollected));

				if (m_EntryType == MapEntryType.Default) 
				{
					// Other entry types already built the ribbon in Start.
					BuildRibbonMesh();
				}

				// On a non-default entry with every level complete, no node is left to unlock, so
				// the spark is skipped. This guard also keeps m_Nodes[LevelsCompleted] in range
				// inside AnimateVFXDownSpline.
				if (m_EntryType == MapEntryType.Default || orangeThroneSystem.LevelsCompleted < m_Nodes.Count)
				{
					StartCoroutine(AnimateVFXDownSpline());
				}
				else
				{
					IntroFinished();
				}
			}  break;
		}
	}

	/// <summary>
	/// Reached at the end of each spark coroutine, or straight from StartVFX when no spark runs;
	/// its only step is the FTUE check.
	/// </summary>
	private void IntroFinished()
	{
		PlayFtue();
	}

	private void OnWipeDoneEvent(WipeDoneEvent e)
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();

		if (m_EntryType == MapEntryType.OnWin)
		{
			// Just won a level, update the ribbon, big node
			if (orangeThroneSystem.LevelsCompleted > 0 && orangeThroneSystem.LevelsCompleted < orangeThroneSystem.EventLevels.Count)
			{
				// Marks the just-beaten node complete; a win on the last level, where
				// LevelsCompleted equals the level count, is left out by the check above.
				m_Nodes[orangeThroneSystem.LevelsCompleted - 1].SetState(MapNode.eState.orangeThroneComplete, MapNode.eTransitionType.orangeThroneComplete);
			}

			IAudioManager sys = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
			sys.PlayMusic("mu_orange_throne_map");
		}
		else if (m_EntryType == MapEntryType.OnLose)
		{
			// Just lost a level, the node needs to lock back up to retry
			if (orangeThroneSystem.LastPlayedLevelIndex >= 0 && orangeThroneSystem.LastPlayedLevelIndex < orangeThroneSystem.EventLevels.Count)
			{
				// The check keeps a negative or out-of-range last-played index from indexing
				// m_Nodes.
				m_Nodes[orangeThroneSystem.LastPlayedLevelIndex].SetState(MapNode.eState.locked, MapNode.eTransitionType.orangeThroneFail);
			}

			IAudioManager sys = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
			sys.PlayMusic("mu_orange_throne_map");
		}

		// Runs for every entry type, but DoDoobers acts only on a win or a loss.
		StartCoroutine(DoDoobers());
	}
	
	public void BuildMapReward(int rewardIndex)
	{
		if (m_TreasureChest != null)
		{
			ZDestroy.Destroy(m_TreasureChest);
		}

		m_TreasureChest = Prefabber.Build(UIManager.Get.m_OrangeThroneTreasureChest, m_TreasureChestTransform, true);

		UIMapReward reward = m_TreasureChest.GetComponentInChildren<UIMapReward>();
		if (reward != null)
		{
			// Passes this map as the reward's builder, which the IMapRewardBuilder interface
			// allows.
			reward.setup(MapRewardType.OrangeThroneMap, 0, rewardIndex, this);
		}
	}

	private void BuildRibbonMesh()
	{
		MeshFilter filter = m_RibbonRoot.GetComponent<MeshFilter>();
		if (filter == null)
		{
			filter = m_RibbonRoot.AddComponent<MeshFilter>();
		}

		MeshRenderer renderer = m_RibbonRoot.GetComponent<MeshRenderer>();
		if (renderer == null)
		{
			renderer = m_RibbonRoot.AddComponent<MeshRenderer>();
		}
		renderer.material = m_RibbonMaterial;

		// Ribbon t step per node, e.g. 5 nodes gives 0.25. With m_HighestUnlockedNode at 2, the
		// two values passed are 0.25 and 0.5; the first is clamped to 0 when the head is node 0.
		float tOffset = 1.0f / (m_NodeCount - 1);
		float tOffsetFromHead = m_HighestUnlockedNode * tOffset;

		m_RibbonMesh.Build(
			SplineMesh.SplineType.Vertical,
			transform.position,
			m_SplinePoints,
			m_RibbonSpacing,
			m_RibbonWidth,
			m_RibbonUVMultiplier,
			m_RibbonUnlockedColor,
			m_RibbonLockedColor,
			Mathf.Max(tOffsetFromHead - tOffset, 0f),
			tOffsetFromHead,
			false
		);

		filter.mesh = m_RibbonMesh.ConstructedMesh;
	}

	private IEnumerator AnimateVFXDownSpline()
	{
		IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
		audioManager.PlaySFX("sfx_orange_throne_map_spline_ignite");
		audioManager.PlaySFX("sfx_orange_throne_map_spline_down");
		
		IOrangeThroneSystem manager = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		if (m_EntryType == MapEntryType.Default)
		{
			// Default reveals every node from the top one down. A win targets only the next
			// level's node, index LevelsCompleted. Other entry types leave the cursor as it is.
			m_NextNodeToShow = m_Nodes.Count - 1;
			m_NextNodeT = (1.0f / (m_NodeCount - 1)) * m_NextNodeToShow;
		}
		else if (m_EntryType == MapEntryType.OnWin)
		{
			m_NextNodeToShow = manager.LevelsCompleted;
			m_NextNodeT = (1.0f / (m_NodeCount - 1)) * m_NextNodeToShow;
		}
		
		GameObject instantiatedVFX = Prefabber.Build(m_SplineVFX, m_RibbonRoot.transform, true);
		
		float startTime = Time.time;
		// t runs from 1 to 0 at m_SparkTravelSpeed per second, e.g. a speed of 0.5 takes two
		// seconds, and is clamped so the last frame lands exactly on 0.
		float t = 1.0f;
		while(t > 0.0f)
		{
			t = 1.0f - ((Time.time - startTime) * m_SparkTravelSpeed);
			if (t < 0f)
			{
				t = 0;
			}
			
			if (m_EntryType == MapEntryType.Default) 
			{
				// The ribbon is drawn from the top down to the spark only on default entry; other
				// entries already show it whole.
				m_RibbonMesh.SetVisibleOneToT(t);
			}
			
			if (instantiatedVFX != null)
			{
				instantiatedVFX.transform.localPosition = m_RibbonMesh.GetSplinePositionAtT(t, m_JiggleTime, m_JiggleTime * m_SparkTravelSpeed, m_JiggleAnimation);
			}
			
			// At most one node is handled per frame. Nodes passed during the same frame are shown
			// by the loop after this one.
			if (t <= m_NextNodeT) 
			{
				if (m_EntryType == MapEntryType.OnWin)
				{
					m_Nodes[m_NextNodeToShow].SetState(MapNode.eState.active, MapNode.eTransitionType.orangeThroneUnlock);
					ZDestroy.Destroy(instantiatedVFX);
					instantiatedVFX = null;
					
					// Setting both the cursor and its t to -1 stops this branch from firing again
					// and skips the catch-up loop below.
					m_NextNodeToShow = -1;
					m_NextNodeT = -1;
				}
				else
				{
					ShowNextNode(true);
				}
			}
			yield return null;
		}
		
		while (m_NextNodeToShow >= 0) 
		{
			ShowNextNode(true);
		}
		
		if (m_EntryType == MapEntryType.Default) 
		{
			m_RibbonMesh.SetVisibleOneToT(0f);
			// Pairs with the DisableInputEvent raised in Start, and also leaves the whole ribbon
			// visible.
			ZEventSystem.Raise(new EnableInputEvent());
		}

		if (instantiatedVFX != null)
		{
			ZDestroy.Destroy(instantiatedVFX);
		}
		
		audioManager.StopSFX("sfx_orange_throne_map_spline_down");
		
		IntroFinished();
	}

	/// <summary>
	/// Each popup's flag is set before the popup is raised, so each one shows once per user; the
	/// flag is stored both locally and on the server.
	/// </summary>
	private void PlayFtue()
	{
		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();

		if (m_EntryType == MapEntryType.OnWin)
		{
			// Won and that node reveals an extra moves reward
			if (orangeThroneSystem.LevelsCompleted == 1)
			{
				if (!zCurrentUser.instance.getBool("HasSeenOrangeThroneExtraMovesFTUE", false, UserDataStore.LocalAndServer))
				{
					zCurrentUser.instance.setBool("HasSeenOrangeThroneExtraMovesFTUE", true, UserDataStore.LocalAndServer);
					ZEventSystem.Raise(new DisplayFTUEEvent(
							PetsLocalization.Get("strings", "#OrangeThrone_FTUE_ExtraMoves"),
							true,
							null,
							uiGlobal.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, zFriendFlixUser.GiftTypes.ExtraMoves),
							true,
							new Vector2(0f, kFTUEOffsetY)));
				}
			}
			// Won and that node reveals the snowballs
			else if (orangeThroneSystem.LevelsCompleted == 4)
			{
				if (!zCurrentUser.instance.getBool("HasSeenOrangeThroneSnowballIntroFTUE", false, UserDataStore.LocalAndServer))
				{
					zCurrentUser.instance.setBool("HasSeenOrangeThroneSnowballIntroFTUE", true, UserDataStore.LocalAndServer);
					ZEventSystem.Raise(new DisplayFTUEEvent(
							PetsLocalization.Get("strings", "#OrangeThrone_FTUE_SnowballIntro"),
							true,
							null,
							uiGlobal.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, zFriendFlixUser.GiftTypes.ExtraMoves),
							true,
							new Vector2(0f, kFTUEOffsetY)));
				}
			}
		}
		else if (m_EntryType == MapEntryType.OnLose)
		{
			// Failed on the final level
			if (orangeThroneSystem.LostOnFinalLevel)
			{
				if (!zCurrentUser.instance.getBool("HasSeenOrangeThroneSnowballLossFTUE", false, UserDataStore.LocalAndServer))
				{
					zCurrentUser.instance.setBool("HasSeenOrangeThroneSnowballLossFTUE", true, UserDataStore.LocalAndServer);
					// A loss on the final level also marks the snowball win popup as seen.
					zCurrentUser.instance.setBool("HasSeenOrangeThroneSnowballWinFTUE", true, UserDataStore.LocalAndServer);
					ZEventSystem.Raise(new DisplayFTUEEvent(
							PetsLocalization.Get("strings", "#OrangeThrone_FTUE_SnowballLoss"),
							true,
							null,
							uiGlobal.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, zFriendFlixUser.GiftTypes.FtueCarrots),
							true,
							new Vector2(0f, kFTUEOffsetY)));
				}
			}
		}
		else if (m_EntryType == MapEntryType.Default)
		{
			// Intro screen before any level is completed
			if (orangeThroneSystem.LevelsCompleted == 0 && !zCurrentUser.instance.getBool("HasSeenOrangeThroneIntroFTUE", false, UserDataStore.LocalAndServer))
			{
				zCurrentUser.instance.setBool("HasSeenOrangeThroneIntroFTUE", true, UserDataStore.LocalAndServer);
				ZEventSystem.Raise(new DisplayFTUEEvent(
						PetsLocalization.Get("strings", "#OrangeThrone_FTUE_Intro"),
						true,
						null,
						null,
						true,
						new Vector2(0f, kFTUEOffsetY)));
			}
		}
	}

	/// <summary>
	/// Moves the spark from the last played node down to node 0, locking the nodes it passes.
	/// Example: with 5 nodes and last played index 3, it starts at t 0.75 and locks nodes 3, 2 and
	/// 1 as t crosses 0.75, 0.5 and 0.25, then makes node 0 active again.
	/// </summary>
	private IEnumerator AnimateFailureVFX()
	{
		IOrangeThroneSystem manager = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		m_NextNodeToShow = manager.LastPlayedLevelIndex;
		m_NextNodeT = (1.0f / (m_NodeCount - 1)) * m_NextNodeToShow;

		GameObject instantiatedVFX = Prefabber.Build(m_SplineVFX, m_RibbonRoot.transform, true);

		float startTime = Time.time;
		float startT = (1.0f / (m_NodeCount - 1)) * manager.LastPlayedLevelIndex;
		float t = startT;
		while(t > 0.0f)
		{
			t = startT - ((Time.time - startTime) * m_SparkTravelSpeed);

			if (instantiatedVFX != null)
			{
				instantiatedVFX.transform.localPosition = m_RibbonMesh.GetSplinePositionAtT(t, m_JiggleTime, m_JiggleTime * m_SparkTravelSpeed, m_JiggleAnimation);
			}
			
			// Lock each node above the first as the spark passes it
			if (t <= m_NextNodeT && m_NextNodeToShow > 0)
			{
				// At most one node is locked per frame, and the cursor then steps to the next node
				// down.
				m_Nodes[m_NextNodeToShow].SetState(MapNode.eState.locked, MapNode.eTransitionType.orangeThroneAppear);
				
				m_NextNodeToShow--;
				m_NextNodeT = (1.0f / (m_NodeCount - 1)) * m_NextNodeToShow;
			}

			yield return null;
		}
		
		// Unlock the first level again
		m_Nodes[0].SetState(MapNode.eState.active, MapNode.eTransitionType.orangeThroneUnlock);
		
		if (instantiatedVFX != null)
		{
			ZDestroy.Destroy(instantiatedVFX);
		}
		
		IntroFinished();
	}

	/// <summary>
	/// Each node is built from m_MapNodePrefab under m_UIRoot and left inactive until ShowNextNode
	/// places it on the spline.
	/// </summary>
	private void AddNode(GameObject prefab, int nLevel, LevelRuntime levelRuntime)
	{
		GameObject instantiatedPrefab = Prefabber.Build(m_MapNodePrefab, m_UIRoot, true);

		MapNode node = instantiatedPrefab.GetComponent<MapNode>();
		m_Nodes.Add(node);

		node.Set(nLevel, levelRuntime, true);
		// Set decides the node's starting state; the last unlocked node found becomes the ribbon
		// head for BuildRibbonMesh.
		if (node.CurrentState == MapNode.eState.unlocked)
		{
			m_HighestUnlockedNode = m_Nodes.Count - 1;
		}

		instantiatedPrefab.SetActive(false);
	}

	/// <summary>
	/// Reveals the node at the cursor, gives it a state from progress, and moves the cursor one
	/// node down. Example: with 5 levels and 2 completed, nodes 0 and 1 are complete, node 2 is
	/// active, and nodes 3 and 4 are locked.
	/// </summary>
	private void ShowNextNode(bool playTransitions)
	{
		// Place the node on the spline, matching the UI root's rotation
		m_Nodes[m_NextNodeToShow].transform.localPosition = (m_UIRoot.rotation * m_RibbonMesh.GetSplinePositionAtT(m_NextNodeT, m_JiggleTime, m_SparkTravelSpeed, m_JiggleAnimation));
		m_Nodes[m_NextNodeToShow].transform.localScale = Vector3.one;
		m_Nodes[m_NextNodeToShow].gameObject.SetActive(true);

		// Determine if this node should be set as the current level node
		IOrangeThroneSystem manager = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		int highestCompletedLevel = manager.LevelsCompleted;
		if (m_EntryType == MapEntryType.OnLose)
		{
			// On a loss, the node the player just failed counts as the current level.
			highestCompletedLevel = manager.LastPlayedLevelIndex;
		}

		// The player won and beat the whole event, the node they unlock will be the final node
		if (highestCompletedLevel > manager.EventLevels.Count - 1)
		{
			// e.g. 5 of 5 levels completed becomes 4, so the final node is shown active.
			highestCompletedLevel = manager.EventLevels.Count - 1;
		}
		
		if (highestCompletedLevel == m_NextNodeToShow)
		{
			// On a win the current node stays locked here, because AnimateVFXDownSpline unlocks it
			// when the spark arrives; the final node is the exception.
			if (m_EntryType == MapEntryType.OnWin && highestCompletedLevel != manager.EventLevels.Count - 1)
			{
				// Only won a level, so it's locked still
				m_Nodes[m_NextNodeToShow].SetState(MapNode.eState.locked, playTransitions ? MapNode.eTransitionType.orangeThroneAppear : MapNode.eTransitionType.none);
			}
			else
			{
				// This is the current level, so it is active
				m_Nodes[m_NextNodeToShow].SetState(MapNode.eState.active, playTransitions ? MapNode.eTransitionType.orangeThroneUnlock : MapNode.eTransitionType.none);
			}

		}
		else if (highestCompletedLevel > m_NextNodeToShow)
		{
			// Already completed
			m_Nodes[m_NextNodeToShow].SetState(MapNode.eState.orangeThroneComplete, playTransitions ? MapNode.eTransitionType.orangeThroneAppear : MapNode.eTransitionType.none);
		}
		else
		{
			// Not reached yet
			m_Nodes[m_NextNodeToShow].SetState(MapNode.eState.locked, playTransitions ? MapNode.eTransitionType.orangeThroneAppear : MapNode.eTransitionType.none);
		}

		m_NextNodeToShow--;
		// Once the cursor passes node 0, this t becomes negative, so the spark loops no longer
		// trigger on it.
		m_NextNodeT = (1.0f / (m_NodeCount - 1)) * m_NextNodeToShow;
	}

	private enum NodeStartState
	{
		Hidden,
		Showing
	}

	private void PlaceNodes(NodeStartState startState)
	{
		// Walks every node from the top down without transitions, leaving the cursor at -1.
		m_NextNodeToShow = m_Nodes.Count - 1;
		m_NextNodeT = (1.0f / (m_NodeCount - 1)) * m_NextNodeToShow;
		while (m_NextNodeToShow >= 0) 
		{
			ShowNextNode(false);
		}
	}

	private IEnumerator DoDoobers()
	{
		if (m_EntryType == MapEntryType.OnWin || m_EntryType == MapEntryType.OnLose)
		{
			IOrangeThroneSystem manager = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
			IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

			// On a loss on the final level, doobers spring from the final level node. Otherwise they spring from the last beaten node
			int nodeIndex = manager.LostOnFinalLevel ? m_Nodes.Count - 1 : Mathf.Max(0, manager.LevelsCompleted - 1);
			Transform startTransform = m_Nodes[nodeIndex].transform;
			// The award effect on the last node starts before the clusters and stops after the
			// carrot cluster ends, so it runs through both.
			if (manager.CarrotsEarnedLastLevel > 0)
			{
				//Start the carrot animation on the last node, which is where they will end up
				m_Nodes[m_Nodes.Count - 1].StartAwardVFX();
			}

			if (manager.MovesEarnedLastLevel > 0)
			{
				// Moves and then carrots play one after another, each waiting for its cluster to
				// finish before the next step.
				yield return StartCoroutine(uiGlobal.ShowDooberCluster(zFriendFlixUser.GiftTypes.ExtraMoves, manager.MovesEarnedLastLevel, startTransform, null));
			}

			if (manager.CarrotsEarnedLastLevel > 0)
			{
				yield return StartCoroutine(uiGlobal.ShowDooberCluster(zFriendFlixUser.GiftTypes.Carrots, manager.CarrotsEarnedLastLevel, startTransform, null));
			}			

			if (manager.CarrotsEarnedLastLevel > 0)
			{
				//stop the carrot animation on the last node.
				m_Nodes[m_Nodes.Count - 1].StopAwardVFX();
			}
		}
	}
	
	public void SetNodesClickable(bool value)
	{
		m_NodesClickable = value;
	}
	
	public bool GetNodesClickable()
	{
		return m_NodesClickable;
	}
}

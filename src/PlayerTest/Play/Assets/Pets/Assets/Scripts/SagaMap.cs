/*
 * Drives the scrolling saga map. It builds one runtime entry per chapter, loads the current zone
 * and its neighbours, places loaded zones end to end, and separates them with stencil dividers.
 * Every frame, Update turns drags, requested slides or Max's position into horizontal camera
 * motion, clamped to limits that UpdateCamLimits recomputes. Moving past a zone's extents starts
 * BeginZoneTransition, which downloads the zone, unloads distant zones and switches the current
 * zone. After the first zone loads, InitialZoneLoaded spawns Max, waits out the screen wipe, and
 * then runs the unlock sequence, the first-time tutorial, or a snap to a node with popups. Shared
 * flags such as m_RoomTransitionInProgress and m_UnlockingNewLevel, together with the fade state
 * machine, coordinate these coroutines with outside callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Pets.Scripts;
using com.ea.pets.model.proto;
using leash.core.assetbundles;
using leash.core.config;
using leash.core.debug;
using leash.core.facebook;
using leash.core.iap;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using leash.game.chase;
using leash.game.logic;
using leash.game.progress;
using leash.game.puzzle;
using leash.game.state;
using leash.game.ui;
using UnityEngine;

/// <summary>
/// Awake publishes the instance through Get and starts LoadInitialZone at once, so zone loading
/// begins before Start runs. OnDisable clears Get again.
/// </summary>
public class SagaMap : MonoBehaviour
{
    /// <summary>
    /// Used as the depth (viewport z) when drag positions are turned into world points. The
    /// world-space x delta of a drag therefore depends on this distance from the camera.
    /// </summary>
    public float kDistanceFromCamera = 41.7f;
    /// <summary>
    /// This is both the InputTracker movement threshold set in OnEnable and the smallest per-frame
    /// displacement MoveCamera applies. Smaller moves are dropped rather than applied.
    /// </summary>
    private const float kMinCameraMoveDistance = 0.001f;
    /// <summary>
    /// A camera speed below this counts as stopped and triggers OnCameraStoppedMoving. MapReload
    /// also passes it to WaitForSeconds as its initial delay.
    /// </summary>
    private const float kCameraVelocityEpsilon = 0.1f;

    /// <summary>
    /// Turns how far the camera sits beyond the first or last node into a pull-back velocity. For
    /// example, 2 units left of the first node with factor 3 gives a velocity of 6 back toward it.
    /// </summary>
    public float m_CameraTransitionFactor = 3f;
    /// <summary>
    /// Fraction of the coasting velocity removed per second after a drag ends. A velocity of 4 with
    /// factor 0.1 and a 1/60 s frame loses about 0.0067 that frame, so coasting decays slowly.
    /// </summary>
    public float m_CameraVelocityDampingFactor = 0.1f;
    /// <summary>
    /// While the camera coasts away from the nodes, the pull-back replaces the coasting velocity
    /// only once the coasting speed has fallen below this value.
    /// </summary>
    public float m_TransitionThresholdVelocity = 1f;
    /// <summary>
    /// MoveCamera clamps every velocity to plus or minus this value, including the proportional
    /// slide velocity and the pull-back velocity.
    /// </summary>
    public float m_MaxCameraSpeed = 6f;
    /// <summary>
    /// The next zone is preloaded when the furthest unlocked node is within this many nodes of the
    /// end of its chapter (see nodesToNextZone in LoadInitialZone).
    /// </summary>
    public int m_ChapterPreloadMargin = 5;

    public Camera m_PortraitCamera;
    public Camera m_PortraitUICamera;
    public Camera m_LandscapeCamera;
    public Camera m_LandscapeUICamera;
    public GameObject m_UnityMapHUD;
    public UIManager m_UIManagerPrefab;
    public GameObject m_MapButton;
    public GameObject m_MapButtonViral;
    public GameObject m_ChapterEndGate;
    public GameObject m_ContentEndGate;
    public GameObject m_MaxPrefab;
    public Transform m_MaxRoot;
    public GameObject m_ZoneDividerPrefab;
    public float m_Level1FTUEOffset = 1.5f;
    /// <summary>
    /// Gain for requested slides: velocity = remaining distance × this × deltaTime. At 10 units
    /// away, 50 and 1/60 s this gives about 8.3, which MoveCamera then clamps to m_MaxCameraSpeed.
    /// </summary>
    public float m_CameraSlideSpeed = 50f;

    //--------Fade On End-game-----------
    public float m_FadeAlpha;
    /// <summary>
    /// Duration in seconds of both the fade-out started by FadeForFetch and the fade-in started by
    /// Unfade. The faded alpha target is m_FadeAlpha.
    /// </summary>
    public float m_FadeTime;
    public Material m_RibbonMaterial;
    public float m_RibbonSpacing;
    public float m_RibbonWidth;
    public float m_RibbonUVMultiplier;
    /// <summary>
    /// PawWalkSequence instantiates this prefab repeatedly along the path between two nodes,
    /// alternating sides of the path.
    /// </summary>
    public GameObject m_PawPrefab;
    /// <summary>
    /// Distance trimmed from each end of the paw path, so the paws start and stop short of the node
    /// centres.
    /// </summary>
    public float m_PawBuffer;
    /// <summary>
    /// Sideways offset from the path centre line. The sign flips after each paw so the prints
    /// alternate left and right.
    /// </summary>
    public float m_PawWidth;
    public float m_PawYOffset;
    public float m_SpaceBetweenPaws;
    /// <summary>
    /// Together with m_SpaceBetweenPaws this sets the walk duration as pathLength × time / space. A
    /// 6 unit path with 0.5 spacing and 0.2 s gives 2.4 s.
    /// </summary>
    public float m_TimeBetweenPaws;

    public Color m_RibbonLockedColor;
    public Color m_RibbonUnlockedColor;
    public float m_RibbonBrightenTime;
    public AnimationCurve m_JiggleAnimation;
    public float m_JigglePropagationSpeed;
    public float m_JiggleTime;

    /// <summary>
    /// First-time tutorial dialog that InitialZoneLoaded builds once Max has walked to the first
    /// node. It is initialised with m_FtueTextKey.
    /// </summary>
    public GameObject m_FtueDialogPrefab;
    public string m_FtueTextKey;

    /// <summary>
    /// Player portrait placed on a node's PortraitLocator. PawWalkSequence eases it between nodes,
    /// and StartUnlockVfx reparents it.
    /// </summary>
    public GameObject m_PortraitPrefab;

    /// <summary>
    /// Viewport margin used by IsMaxInBounds. With 0.1, Max's centre must lie between viewport x
    /// 0.1 and 0.9 (before any buffer) to count as on screen.
    /// </summary>
    public float m_ScreenPercentOfflimits;

    /// <summary>
    /// Zone i renders with stencil reference s_StartingStencilValue + i. Divider i gets i - 1 on
    /// its left stencil and i on its right, so each divider separates the zone before it from the
    /// zone after it.
    /// </summary>
    private static readonly int s_StencilRefPropertyID = Shader.PropertyToID("_StencilRef");
    private static readonly int s_StartingStencilValue = 10;

    private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "SagaMap");

    /// <summary>
    /// Set in InitialZoneLoaded only after the screen wipe finishes. CameraCanMove returns false
    /// until then, so Update does not move the camera during loading.
    /// </summary>
    private bool m_Initialized;
    private Camera m_MapCamera;
    private Camera m_MainCamera;
    /// <summary>
    /// Horizontal camera limits computed by UpdateCamLimits. MoveCamera clamps to them and
    /// CanCenterAtXLocation tests against them.
    /// </summary>
    private float m_MinCameraX;
    private float m_MaxCameraX;
    /// <summary>
    /// Velocity applied in the previous frame. Damping carries it forward after a drag ends, and
    /// input start and orientation changes zero it.
    /// </summary>
    private float m_LastFrameCameraVelocity;
    private GameObject m_pUnityHUD;
    /// <summary>
    /// One entry per chapter, indexed by chapter index, created in LoadInitialZone. Most methods
    /// index it with m_CurrentZoneIndex, which CheckCurrentZoneBounds keeps inside the array.
    /// </summary>
    private MapZoneRuntimeData[] m_ZoneData;
    /// <summary>
    /// Reward chests that register themselves through Register. SetFadeLevel fades them with the
    /// zone nodes.
    /// </summary>
    private List<UIMapReward> m_TreasureChests = new List<UIMapReward>();
    /// <summary>
    /// Chapter count plus one, so both outer edges of every zone have a divider. ZoneLoaded
    /// positions them.
    /// </summary>
    private ZoneDivider[] m_ZoneDividers;
    private bool m_Dragging;
    /// <summary>
    /// Last drag position as a screen ratio. Each processed move event measures its world delta
    /// from here and then overwrites it.
    /// </summary>
    private Vector2 m_LastFrameMouseRatio;
    /// <summary>
    /// Move events gathered between frames. GetCameraVelocityFromInput drains them while dragging,
    /// and Update clears any left over at the end of every frame.
    /// </summary>
    private Queue<InputMoveEvent> m_MoveQueue;
    /// <summary>
    /// True while DownloadZone blocks on a download or BeginZoneTransition switches zones. It stops
    /// new transitions, drags and further DownloadZone work.
    /// </summary>
    private bool m_RoomTransitionInProgress;
    private bool m_NodesClickable = true;
    private ZEventBank m_EventBank;
    private List<GameObject> m_GameObjects;
    /// <summary>
    /// Overall index of the furthest unlocked level, or of the level being unlocked. The unlock
    /// visuals (StartUnlockVfx, VisuallyUnlockNextNode, StartActiveVfx) act on this node.
    /// </summary>
    private int m_ProgressLevelIndex = 0;
    /// <summary>
    /// Ensures MapReload requests at most one map reload for this instance.
    /// </summary>
    private bool m_MapIsReloading = false;
    private UIManager m_InstantiatedUIManager;
    private Vector3 m_RequestedCameraPosition;
    /// <summary>
    /// Set by SlideCameraToPosition. While true, Update steers toward m_RequestedCameraPosition
    /// instead of following the drag. OnCameraStoppedMoving clears it.
    /// </summary>
    private bool m_CameraPositionRequested;
    /// <summary>
    /// True while a drag, slide or coast is in progress. OnCameraStoppedMoving acts only when this
    /// is set, which makes RepositionMax run once per movement.
    /// </summary>
    private bool m_CameraIsMoving;
    private MapNodePool m_MapNodePool;
    /// <summary>
    /// Level the map opens around. During an unlock it is the previous level, or the last level of
    /// the previous chapter when a new zone unlocks.
    /// </summary>
    private LevelRuntime m_InitialLoadLevel;
    private int m_CurrentZoneIndex;
    /// <summary>
    /// Chapter index of the furthest unlocked level. It caps how far right camera limits extend and
    /// which neighbouring zones are preloaded.
    /// </summary>
    private int m_HighestUnlockedZone;
    private Relationship m_InstantiatedMax;
    private FadeState m_FadeState;
    private float m_FadeStartTime;
    private float m_FadeEndTime;
    /// <summary>
    /// Set by DailyBonusFinished and consumed by OnPopupClosed, which then opens the next level or
    /// viral gate popup once.
    /// </summary>
    private bool m_WaitingToOpenNextLevelDialog;
    private bool m_WaitingForScreenWipe;
    private bool m_ScreenWipeFinished;
    /// <summary>
    /// Set by the listeners that DownloadZone installs. A failure resets the zone to Unloaded so a
    /// later attempt can retry.
    /// </summary>
    private bool m_DownloadFailed;
    private bool m_SimStarted;
    /// <summary>
    /// While true, Update pins the camera x to Max's apparent position and skips all other camera
    /// logic.
    /// </summary>
    private bool m_CameraLockedToMax;
    /// <summary>
    /// Set when the map opens on a fresh unlock or when CameraSlideNextZone runs. It blocks player
    /// camera control and holds InitialZoneLoaded until OnLevelUnlockSequenceFinished clears it.
    /// </summary>
    private bool m_UnlockingNewLevel;
    private bool m_UnlockingNewZone;
    private GameObject m_InstantiatedPortrait;

    public Camera Camera { get { return m_MapCamera; } }
    /// <summary>
    /// Static access point set in Awake and set to null in OnDisable. Callers must expect null
    /// while the map is disabled.
    /// </summary>
    public static SagaMap Get { get; private set; }
    public int CurrentSection { get { return m_CurrentZoneIndex; } }
    /// <summary>
    /// True during a zone switch or the walk into a newly unlocked zone.
    /// </summary>
    public bool TransitionInProgress { get { return m_RoomTransitionInProgress || m_UnlockingNewZone; } }
    public GameObject MapHUD { get { return m_pUnityHUD; } }
    public int HighestUnlockedZone
    {
        get { return m_HighestUnlockedZone; }
    }
    public FadeState CurrentFadeState { get { return m_FadeState; } }
    public bool LevelUnlockInProgress { get { return m_UnlockingNewLevel; } }

    /// <summary>
    /// Raising this event moves the map to the zone index passed as level and recentres on that
    /// zone's first node (see OnSagaMapTransitionEvent).
    /// </summary>
    public class SagaMapTransitionEvent : ZGameEvent
    {
        public SagaMapTransitionEvent(int level) { this.level = level; }
        public int level { get; private set; }
    }

    /// <summary>
    /// Normal, then FadingOut (FadeForFetch), then Faded (Update), then FadingIn (Unfade), then
    /// Normal (Update). Calls made in any other state are ignored.
    /// </summary>
    public enum FadeState
    {
        Normal,
        FadingOut,
        Faded,
        FadingIn,
        Fade1 = Normal,     // the map at full alpha (the name Relationship reads)
    }

    /// <summary>
    /// Read from the UI globals in InitialZoneLoaded. OpenNextRoundScreen opens the next round or
    /// viral gate popup, while FocusOnNode only centres the camera. It is always reset to
    /// FocusOnNode afterwards.
    /// </summary>
    public enum PostRoundMapBehavior
    {
        FocusOnNode,
        OpenNextRoundScreen,
    }

    private void Awake()
    {
        Get = this;
        m_InstantiatedUIManager = Instantiate(m_UIManagerPrefab);
        m_MoveQueue = new Queue<InputMoveEvent>();
        m_Dragging = false;
        m_RoomTransitionInProgress = false;
        m_GameObjects = new List<GameObject>();

        m_MainCamera = Camera.main;
        // The scene's default main camera stays inactive while the map exists. OnDestroy turns it
        // back on.
        m_MainCamera.gameObject.SetActive(false);

        // Chooses the orientation camera before loading starts, because later zone and camera code
        // uses m_MapCamera.
        this.SetCameraForOrientation();
        StartCoroutine(LoadInitialZone());
    }

    private void Start()
    {
        m_FadeState = FadeState.Normal;
        m_WaitingToOpenNextLevelDialog = false;
        zCurrentUser.instance.resetConnectionFlag();
    }

    private void OnEnable()
    {
        // Every listener lives in this bank until OnDisable calls RemoveAll. Input events feed
        // drag handling, and the other events drive unlocks, sync, orientation, popups and zone
        // transitions.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<InputStartEvent>(OnInputStartEvent),
            ZEventBank.Listener<InputStopEvent>(OnInputStopEvent),
            ZEventBank.Listener<InputMoveEvent>(OnInputMoveEvent),
            ZEventBank.Listener<UnlockLevelsEvent>(OnUnlockLevelsEvent),
            ZEventBank.Listener<CParseOperationEvent>(OnParseLoginEvent),
            ZEventBank.Listener<ScreenOrientationChangeEvent>(OnScreenOrientationChangeEvent),
            ZEventBank.Listener<ShowForPopupDestroy>(OnPopupClosed),
            ZEventBank.Listener<WipeDoneEvent>(OnWipeDoneEvent),
            ZEventBank.Listener<SagaMapTransitionEvent>(OnSagaMapTransitionEvent)
        );

        // Keeps the input tracker's move threshold equal to the camera's minimum move distance.
        // OnDestroy restores the default threshold.
        InputTracker.Get.SetMovementThreshold(kMinCameraMoveDistance);
        PromotionalRewardUtil.Check();

        SubsystemContainerSingleton<GameSystems>.Get<ICreditUIManager>().Surface();

        IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        // Paired with the removal in OnDisable. When the player logs in, the portrait is refreshed
        // with their profile picture.
        facebook.LoggedInStatusChanged += OnFacebookLogInStatusChanged;
    }

    private void OnDisable()
    {
        Get = null;
        m_EventBank.RemoveAll();

        if (SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>() != null)
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopSFX("sfx_map_reward_waiting", 0f);
        }

        IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        facebook.LoggedInStatusChanged -= OnFacebookLogInStatusChanged;

        StopCoroutine("NormalPlaythroughSimulate");
    }

    public void CheckSimStart(bool active)
    {
        // Any running simulation is stopped first. It restarts only if active is true and no
        // simulation was already marked as started. Passing false clears the mark so a later call
        // can start it again.
        StopCoroutine("NormalPlaythroughSimulate");
        if (active)
        {
            if (!m_SimStarted)
            {
                m_SimStarted = true;
                StartCoroutine(NormalPlaythroughSimulate());
            }
        }
        else
        {
            m_SimStarted = false;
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

    /// <summary>
    /// Automated playthrough for performance runs. Each frame it waits while the debug menu is
    /// open. The first time no dialog is up, or the pre-round popup appears, it requests the
    /// furthest unlocked level. It force-closes other popups until the pre-round popup is queued or
    /// showing, then snapshots memory between two 2.5 s waits and raises a play click.
    /// </summary>
    private IEnumerator NormalPlaythroughSimulate()
    {
        MonoSingleton<RuntimeStatsTracker>.Instance.EnableMemoryReportTracking();

        bool showingDialog = false;

        // Wait until a dialog pops up. Then close it. Then start the game.
        while(true)
        {
            yield return null;

            IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            if (uiGlobal.IsDebugMenuOpen())
            {
                continue;
            }

            bool preRoundPopupIsShowing = Singleton<UIPopupManager>.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PreRoundPopup);
            // showingDialog makes the level request happen at most once. Later frames only close
            // stray popups until the pre-round popup shows up.
            if (!showingDialog)
            {
                bool dialogIsShowing = uiGlobal.isModalDialogActive() || Singleton<UIPopupManager>.Instance.IsPopupShowing();
                if (!dialogIsShowing || preRoundPopupIsShowing)
                {
                    showingDialog = true;

                    if (!preRoundPopupIsShowing)
                    {
                        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
                        LevelRuntime maxLevel = playerProgress.GetFurthestUnlockedLevel();
                        UIManager.Get.GoLevel(maxLevel, false, false);
                    }
                }
            }

            if (Singleton<UIPopupManager>.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PreRoundPopup))
            {
                break;
            }

            if (Singleton<UIPopupManager>.Instance.IsPopupShowing())
            {
                Singleton<UIPopupManager>.Instance.ForceCloseTopPopup();
            }
        }

        yield return new WaitForSeconds(2.5f);
        TakeSimPerformanceSnapshot();
        yield return new WaitForSeconds(2.5f);

        // Synthetic button carrying the play command, raised as a UI message as if the player
        // pressed play on the pre-round popup.
        var button = new UIButtonZ { m_IntData = 0, m_ClickCommand = "play" };
        ZEventSystem.Raise(new UIMessageEvent(button, null));
        Singleton<UIPopupManager>.Instance.DestroyAllPopupsWithoutAnimation();
        yield break;
    }

    /// <summary>
    /// Logs the latest and maximum managed memory. Each series is logged only if the stats tracker
    /// has it.
    /// </summary>
    private void TakeSimPerformanceSnapshot()
    {
        if (MonoSingleton<RuntimeStatsTracker>.HasInstance)
        {
            RuntimeStatsTracker runtimeStats = MonoSingleton<RuntimeStatsTracker>.Instance;

            if (runtimeStats.TotalManagedMemory != null)
            {
                s_Log.Info(
                    "TakeSimPerformanceSnapshot",
                    "[SIM_PERF] Mono total - {0:0.0}MB max={1:0.0}MB",
                    runtimeStats.TotalManagedMemory.LatestSample,
                    runtimeStats.TotalManagedMemory.Maximum);
            }

            if (runtimeStats.UsedManagedMemory != null)
            {
                s_Log.Info(
                    "TakeSimPerformanceSnapshot",
                    "[SIM_PERF] Mono used - {0:0.0}MB max={1:0.0}MB",
                    runtimeStats.UsedManagedMemory.LatestSample,
                    runtimeStats.UsedManagedMemory.Maximum);
            }
        }
    }

    private void SetCameraForOrientation()
    {
        ScreenOrientation orientation = Screen.orientation;

        // Only the two portrait orientations use the portrait cameras. Every other reported
        // orientation falls through to the landscape pair.
        if (orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown)
        {
            m_LandscapeCamera.gameObject.SetActive(false);
            m_PortraitCamera.gameObject.SetActive(true);
            m_PortraitCamera.tag = "MainCamera";

            SetCamera(m_PortraitCamera, m_PortraitUICamera);
        }
        else
        {
            m_PortraitCamera.gameObject.SetActive(false);
            m_LandscapeCamera.gameObject.SetActive(true);
            m_LandscapeCamera.tag = "MainCamera";

            SetCamera(m_LandscapeCamera, m_LandscapeUICamera);
        }
    }

    /// <summary>
    /// Stores the map camera used by all movement code, and points the HUD canvas at the UI camera,
    /// 5 units past the near clip plane of Camera.main.
    /// </summary>
    public void SetCamera(Camera mapCamera, Camera uiCamera)
    {
        m_MapCamera = mapCamera;
        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        uiGlobal.HUDCanvas.worldCamera = uiCamera;
        uiGlobal.HUDCanvas.planeDistance = Camera.main.nearClipPlane + 5.0f;
    }

    /// <summary>
    /// This is used to tell the Saga Map that the Daily Bonus is finished
    /// and that it should pop open the next level dialog.
    /// </summary>
    public void DailyBonusFinished()
    {
        m_WaitingToOpenNextLevelDialog = true;
    }

    /// <summary>
    /// This is used to open the next level dialog.
    /// </summary>
    public void OpenNextLevelPopup(int levelIndex)
    {
        // Searches only the current zone, so a level in another zone, or one whose node is
        // missing, opens nothing.
        MapNode node = m_ZoneData[m_CurrentZoneIndex].Zone.GetNode(levelIndex);
        if (node != null)
        {
            node.GoToLevel();
        }
    }

    /// <summary>
    /// This is used to open the viral gate popup if we are at a viral gate chapter.
    /// </summary>
    public void OpenViralGatePopup()
    {
        // Find the current active chapter
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        ChapterRuntime chapterRuntime = playerProgress.GetCurrentActiveViralGateChapter();
        if (chapterRuntime != null)
        {
            // The chapter index doubles as the zone index. The range check and the Zone null check
            // skip gates in zones that are not loaded.
            int zone = chapterRuntime.ChapterIndex;
            if (zone >= 0 && zone < m_ZoneData.Length && m_ZoneData[zone].Zone != null)
            {
                // Get the viral gate
                MapNode node = m_ZoneData[zone].Zone.GetViralGateNode();
                if (node != null)
                {
                    // Open the node
                    node.GoToLevel();
                }
            }
        }
    }

    /// <summary>
    /// Starts the walk into the next zone. It sets the first level of the next chapter as the
    /// progress level and raises both unlock flags so the player cannot drag. Once that zone is
    /// loaded, it locks the first node, sends Max to it and locks the camera on Max. Nothing
    /// happens while a viral gate is active or when there is no next zone.
    /// </summary>
    public void CameraSlideNextZone(int chapterIndex)
    {

        //dont slide the camera if there is an active viral gate
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        ChapterRuntime chapterRuntime = playerProgress.GetCurrentActiveViralGateChapter();
        if (chapterRuntime != null)
        {
            return;
        }

        int zone = chapterIndex + 1;

        //dont slide the camera if there is no next zone
        if (zone < 0 || zone >= m_ZoneData.Length)
        {
            return;
        }

        MapZoneRuntimeData zoneData = m_ZoneData[zone];

        // Relies on Chapters being indexed the same way as m_ZoneData, which LoadInitialZone sets
        // up from the same chapter list.
        ChapterRuntime chapter = playerProgress.Chapters[zone];

        m_ProgressLevelIndex = chapter.FirstLevelIndex;
        m_UnlockingNewLevel = true;
        m_UnlockingNewZone = true;
        Action loadComplete = delegate
        {
            if (zoneData.Zone != null)
            {
                zoneData.Zone.SetNodeState(m_ProgressLevelIndex, MapNode.eState.locked, MapNode.eTransitionType.none);
                m_InstantiatedMax.WalkToXPosition(zoneData.Zone.orderedTrans[0].x);
                LockCameraOnMax();
            }
        };
        // Runs immediately when the zone is already loaded. Otherwise the action is stored as the
        // zone's load-complete handler to run later.
        if (zoneData.State == LoadingState.Loaded)
        {
            loadComplete();
        }
        else
        {
            zoneData.LoadCompleteHandler = loadComplete;
        }

    }

    private void Update()
    {
        // Keeps m_CurrentZoneIndex inside the zone array before any indexing below.
        CheckCurrentZoneBounds();

        if (m_CameraLockedToMax)
        {
            // Only x follows Max, so height and depth stay fixed. Velocity is not updated in this
            // branch, so coasting resumes from the old value when the camera is unlocked.
            m_MapCamera.transform.position = new Vector3(m_InstantiatedMax.GetApparentXPosition(), m_MapCamera.transform.position.y, m_MapCamera.transform.position.z);
        }
        else if (CameraCanMove())
        {
            float camVelocity = 0.0f;
            // The frame time is floored at 1/60 s. This keeps the distance-over-time drag velocity
            // from spiking on very short frames.
            float deltaTime = Mathf.Max(0.016666668f, Time.deltaTime);
            if (m_CameraPositionRequested)
            {
                // Proportional approach: the velocity shrinks as the camera nears the target. At 2
                // units with speed 50 and 1/60 s the result is about 1.67 per second, and it
                // reaches zero once below the epsilon.
                camVelocity = (m_RequestedCameraPosition.x - m_MapCamera.transform.position.x) * m_CameraSlideSpeed * deltaTime;

                // Small leftover speed ends the slide. OnCameraStoppedMoving clears the request
                // and may send Max back on screen.
                if (Mathf.Abs(camVelocity) < kCameraVelocityEpsilon)
                {
                    camVelocity = 0.0f;
                    OnCameraStoppedMoving();
                }
            }
            else if (PlayerCanMoveCamera())
            {
                if (m_Dragging)
                {
                    m_CameraIsMoving = true;
                    // Change velocity based on velocity of finger
                    camVelocity = GetCameraVelocityFromInput(deltaTime);
                }
                else
                {
                    // Dampen velocity
                    float velFactor = m_LastFrameCameraVelocity * m_CameraVelocityDampingFactor * deltaTime;
                    camVelocity = m_LastFrameCameraVelocity - velFactor;

                    //overwrite whatever is happening above with being pulled to the nearest box. When you are off the ends of the zone, reduce the easing out the the easeIn.
                    List<Vector3> normalBounds = m_ZoneData[m_CurrentZoneIndex].Zone.orderedTrans;
                    float velocityToPullToNearestBox = 0f;
                    if (normalBounds != null && normalBounds.Count > 0)
                    {
                        if (m_MapCamera.transform.position.x < normalBounds[0].x)
                        {
                            velocityToPullToNearestBox = (normalBounds[0].x - m_MapCamera.transform.position.x) * m_CameraTransitionFactor;
                        }

                        if (m_MapCamera.transform.position.x > normalBounds[normalBounds.Count - 1].x)
                        {
                            velocityToPullToNearestBox = (normalBounds[normalBounds.Count - 1].x - m_MapCamera.transform.position.x) * m_CameraTransitionFactor;
                        }
                    }

                    // The pull replaces coasting in two cases. In the first, the pull opposes the
                    // coasting direction and coasting is slower than the threshold. In the second,
                    // the two agree (or one is zero) and the pull is stronger. Example: 1 unit
                    // past the last node with factor 3 gives a pull of -3. Coasting at +0.5, which
                    // is below 1, gives way to -3.
                    if (camVelocity * velocityToPullToNearestBox < 0.0f && Mathf.Abs(camVelocity) < m_TransitionThresholdVelocity ||
                        camVelocity * velocityToPullToNearestBox >= 0.0f && Mathf.Abs(velocityToPullToNearestBox) > Mathf.Abs(camVelocity))
                    {
                        camVelocity = velocityToPullToNearestBox;
                    }

                    // A coast or pull that has decayed below the epsilon counts as stopped, so Max
                    // can be repositioned once.
                    if (Mathf.Abs(camVelocity) < kCameraVelocityEpsilon)
                    {
                        OnCameraStoppedMoving();
                    }
                }
            }

            // MoveCamera may still clamp this velocity, but the unclamped value is stored for next
            // frame's damping.
            MoveCamera(camVelocity, deltaTime);
            m_LastFrameCameraVelocity = camVelocity;
        }
        else
        {
            // When the camera cannot move, any leftover momentum is discarded so it does not
            // resume afterwards.
            m_LastFrameCameraVelocity = 0.0f;
        }
        // Events that arrive while the camera is not processing drag input are dropped rather than
        // replayed later.
        m_MoveQueue.Clear();

        // Moving past the current zone's extents starts a transition to the neighbour. Indices of
        // -1 or Length are rejected by the bounds checks inside BeginZoneTransition and
        // DownloadZone.
        if (m_RoomTransitionInProgress == false && m_MapCamera.transform.position.x < m_ZoneData[m_CurrentZoneIndex].MinXExtent)
        {
            StartCoroutine(BeginZoneTransition(m_CurrentZoneIndex - 1, false));
        }

        if( m_RoomTransitionInProgress==false &&  m_MapCamera.transform.position.x > m_ZoneData[m_CurrentZoneIndex].MaxXExtent)
        {
            StartCoroutine(BeginZoneTransition(m_CurrentZoneIndex + 1, false));
        }

        // Alpha is interpolated on elapsed time over m_FadeTime. With a time of 0.5 and
        // m_FadeAlpha 0.3, 0.25 s into a fade-out gives 0.65. Lerp clamps, so late frames hold the
        // end value until the state advances.
        switch (m_FadeState)
        {
            case FadeState.FadingOut:
                SetFadeLevel(Mathf.Lerp(1.0f, m_FadeAlpha, (Time.time - m_FadeStartTime) / (m_FadeEndTime - m_FadeStartTime)));
                if (Time.time >= m_FadeEndTime)
                {
                    m_FadeState = FadeState.Faded;
                }
                break;
            case FadeState.FadingIn:
                SetFadeLevel(Mathf.Lerp(m_FadeAlpha, 1.0f, (Time.time - m_FadeStartTime) / (m_FadeEndTime - m_FadeStartTime)));
                if (Time.time >= m_FadeEndTime)
                {
                    m_FadeState = FadeState.Normal;
                }
                break;
        }
    }

    /// <summary>
    /// Looks up the zone by the level's chapter. Levels in unloaded zones are ignored.
    /// </summary>
    public void SetMapNodeState(int levelIndex, MapNode.eState state, MapNode.eTransitionType transition)
    {
        MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(levelIndex);
        if (zoneData != null && zoneData.Zone != null)
        {
            zoneData.Zone.SetNodeState(levelIndex, state, transition);
        }
    }

    /// <summary>
    /// Returns an empty list when the current zone is not loaded, so callers can iterate without a
    /// null check.
    /// </summary>
    public List<Transform> OrderedRelationshipLocations()
    {
        var transforms = m_ZoneData[m_CurrentZoneIndex].Zone != null ? m_ZoneData[m_CurrentZoneIndex].Zone.orderedRelationshipLocations : new List<Transform>();
        return transforms;
    }

    /// <summary>
    /// Projects the transform into viewport space. The buffer widens the accepted band on both
    /// sides: with 0.1 off-limits and buffer 0.05, x must lie between 0.05 and 0.95.
    /// </summary>
    public bool IsMaxInBounds(Transform t, float buffer = 0f)
    {
        Vector3 viewportPt = m_MapCamera.WorldToViewportPoint(t.position);
        if (viewportPt.x + buffer > m_ScreenPercentOfflimits && viewportPt.x - buffer < 1.0f - m_ScreenPercentOfflimits)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only when the zone array exists and the current zone has both its loaded prefab and its
    /// zone component.
    /// </summary>
    public bool HasLoadedSection()
    {
        if (m_ZoneData != null &&
            m_ZoneData[m_CurrentZoneIndex] != null &&
            m_ZoneData[m_CurrentZoneIndex].LoadedPrefab != null &&
            m_ZoneData[m_CurrentZoneIndex].Zone != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks every zone and returns true as soon as one is in the Loading state.
    /// </summary>
    public bool IsAnyLoading()
    {
        if (m_ZoneData != null)
        {
            for (int index = 0; index < m_ZoneData.Length; ++index)
            {
                if (m_ZoneData[index].State == LoadingState.Loading)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only the x of dest is used. Update slides there unless the camera is locked to Max or cannot
    /// move. The request ends when the remaining speed falls below the epsilon.
    /// </summary>
    public void SlideCameraToPosition(Vector3 dest)
    {
        m_RequestedCameraPosition = dest;
        m_CameraPositionRequested = true;
        m_CameraIsMoving = true;
    }

    /// <summary>
    /// Inclusive test against the current camera limits. The result changes whenever
    /// UpdateCamLimits runs.
    /// </summary>
    public bool CanCenterAtXLocation(float xPosition)
    {
        return xPosition >= m_MinCameraX && xPosition <= m_MaxCameraX;
    }

    /// <summary>
    /// Finds the first touch listener under the current zone, or returns null when that zone is not
    /// loaded.
    /// </summary>
    public Character_Touch_Listener MapSecondaryCharacter()
    {
        if (m_ZoneData[m_CurrentZoneIndex] != null &&
            m_ZoneData[m_CurrentZoneIndex].Zone != null)
            return m_ZoneData[m_CurrentZoneIndex].Zone.GetComponentInChildren<Character_Touch_Listener>();

        return null;
    }


    /// <summary>
    /// Starts a fade-out only from Normal and disables node clicks until Unfade. Update finishes
    /// the fade and sets Faded.
    /// </summary>
    public void FadeForFetch()
    {
        if (m_FadeState == FadeState.Normal)
        {
            SetNodesClickable(false);
            m_FadeState = FadeState.FadingOut;
            m_FadeStartTime = Time.time;
            m_FadeEndTime = Time.time + m_FadeTime;
        }
    }

    /// <summary>
    /// Fades back in only from Faded. A call made while still FadingOut is ignored, which leaves
    /// the map faded.
    /// </summary>
    public void Unfade()
    {
        if (m_FadeState == FadeState.Faded)
        {
            SetNodesClickable(true);
            m_FadeState = FadeState.FadingIn;
            m_FadeStartTime = Time.time;
            m_FadeEndTime = Time.time + m_FadeTime;
        }
    }

    private void OnFacebookLogInStatusChanged(bool isLoggedIn)
    {
        if (isLoggedIn)
        {
            SetupPlayerPortrait();
        }
    }

    /// <summary>
    /// Stops coasting, switches to the matching camera pair, and recentres on the currently
    /// selected level's node.
    /// </summary>
    public void OnScreenOrientationChangeEvent(ScreenOrientationChangeEvent e)
    {
        IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        //make sure the camera stops moving.
        m_LastFrameCameraVelocity = 0.0f;

        //deactivate the old camera
        SetCameraForOrientation();
        this.SnapToMapNode(game.SelectedLevelRuntime.MapNodeIndex);
    }

    private void OnInputStartEvent(InputStartEvent e)
    {
        // Starts a drag. The start position becomes the reference for the first move delta, and
        // old momentum is cleared.
        m_Dragging = true;
        // Set up for acceleration calculations
        m_LastFrameMouseRatio = InputTracker.Get.ScreenToRatio(e.start);
        m_LastFrameCameraVelocity = 0.0f;
    }

    private void OnInputStopEvent(InputStopEvent e)
    {
        m_Dragging = false;
    }

    private void OnInputMoveEvent(InputMoveEvent e)
    {
        m_MoveQueue.Enqueue(e);
    }

    /// <summary>
    /// Finds the chapter that holds the furthest unlocked MapNodeIndex by summing node counts. With
    /// chapters of 10 and 12 nodes, index 14 falls in chapter 1 (10 ≤ 14 &lt; 22). When the highest
    /// zone changes, the old zone's end gate is removed.
    /// </summary>
    private void OnUnlockLevelsEvent(UnlockLevelsEvent e)
    {


        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        LevelRuntime unlockedLevel = playerProgress.GetFurthestUnlockedLevel();
        int highestLevelIndex = unlockedLevel.MapNodeIndex;

        // Records the new furthest stop so the next map load does not treat this level as freshly
        // unlocked (see the comparison in LoadInitialZone).
        zCurrentUser.instance.setInt("LastMovedToMapStop", unlockedLevel.OverallLevelIndex, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Levels Unlocked");

        int nodeCounter = 0;
        for (int i = 0; i < playerProgress.Chapters.Count; ++i)
        {
            ChapterRuntime chapterRuntime = playerProgress.Chapters[i];
            if (highestLevelIndex >= nodeCounter && highestLevelIndex < nodeCounter + chapterRuntime.NodeCount)
            {
                if (i != m_HighestUnlockedZone && m_ZoneData[m_HighestUnlockedZone].Zone != null)
                {
                    m_ZoneData[m_HighestUnlockedZone].Zone.RemoveEndGate();
                }
                m_HighestUnlockedZone = i;
                if (!chapterRuntime.HasViralGate)
                {
                    // Chapters with a viral gate keep their node range. The others widen to the
                    // full chapter range.
                    m_ZoneData[i].UpdateNodeRange(nodeCounter, nodeCounter + chapterRuntime.NodeCount);
                }
                break;
            }
            nodeCounter += chapterRuntime.NodeCount;
        }

        // When progress now reaches past the current zone, the adjacent zone is loaded if needed
        // and the camera limits are recomputed.
        if(m_HighestUnlockedZone > m_CurrentZoneIndex)
        {
            if(m_ZoneData[m_CurrentZoneIndex + 1].State == LoadingState.Unloaded)
            {
                StartCoroutine(m_ZoneData[m_CurrentZoneIndex+1].StartAsyncLoad(DownloadFlags.None, true));
                UpdateCamLimits();
            }
        }
    }

    private void OnParseLoginEvent(CParseOperationEvent e)
    {
        // Only a successful login starts a sync. Game data is not synced from here.
        if (e.Operation == CParseWrapper.EOperation.Login)
        {
            if (e.Result)
            {
                startSync(zFriendFlixUser.shouldAutoSync(true), false);
            }
        }
    }

    public void OnPopupClosed(ShowForPopupDestroy e)
    {
        // Acts once after DailyBonusFinished. An active viral gate takes precedence over the next
        // level popup, and the flag is cleared either way.
        if (m_WaitingToOpenNextLevelDialog == true)
        {
            IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            ChapterRuntime gateChapter = playerProgress.GetCurrentActiveViralGateChapter();
            if (gateChapter != null)
            {
                OpenViralGatePopup();
            }
            else
            {
                LevelRuntime maxLevel = playerProgress.GetFurthestUnlockedLevel();
                int nextLevelIndex = maxLevel.OverallLevelIndex;
                OpenNextLevelPopup(nextLevelIndex);
            }


            m_WaitingToOpenNextLevelDialog = false;
        }
    }

    public void OnWipeDoneEvent(WipeDoneEvent e)
    {
        // Releases the wait loop in InitialZoneLoaded when it is waiting for the screen wipe to
        // finish.
        m_ScreenWipeFinished = true;
    }

    public void OnSagaMapTransitionEvent(SagaMapTransitionEvent e)
    {
        StartCoroutine(BeginZoneTransition(e.level, true));
    }

    private void OnDestroy()
    {
        // Leaves the UI globals out of tutorial mode with the HUD clickable, so the next screen
        // does not inherit map-only states.
        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        if (uiGlobal != null)
        {
            uiGlobal.forceInFTUE(false);
            uiGlobal.SetHudIsClickable(true);
        }

        if (m_InstantiatedUIManager != null)
        {
            ZDestroy.Destroy(m_InstantiatedUIManager.gameObject);
        }

        if (m_pUnityHUD != null)
        {
            ZDestroy.Destroy(m_pUnityHUD);
            m_pUnityHUD = null;
        }

        InputTracker.Get.ResetMovementThreshold();

        foreach (GameObject go in m_GameObjects)
        {
            ZDestroy.Destroy(go);
        }

        // Unloads every zone and drops the array, so anything that indexes m_ZoneData after
        // destruction fails.
        for (int i = 0; i < m_ZoneData.Length; ++i)
        {
            m_ZoneData[i].Unload();
        }
        m_ZoneData = null;

        for (int i = 0; i < m_ZoneDividers.Length; ++i)
        {
            if (m_ZoneDividers[i] != null)
            {
                ZDestroy.Destroy(m_ZoneDividers[i].gameObject);
            }
        }
        m_ZoneDividers = null;

        // Restores the camera that Awake switched off.
        if (m_MainCamera != null && m_MainCamera.gameObject != null)
        {
            m_MainCamera.gameObject.SetActive(true);
        }

        if (m_InstantiatedMax != null)
        {
            ZDestroy.Destroy(m_InstantiatedMax.gameObject);
            m_InstantiatedMax = null;
        }

        if (m_InstantiatedPortrait != null)
        {
            ZDestroy.Destroy(m_InstantiatedPortrait);
            m_InstantiatedPortrait = null;
        }
    }

    public MapNode GetMapNodeFromPool(GameObject prefab, Transform tParent)
    {
        // The pool is created lazily the first time a node is requested and is parented to this
        // map's transform.
        if (m_MapNodePool == null)
        {
            m_MapNodePool = new MapNodePool(transform);
        }
        return m_MapNodePool.GetNode(prefab, tParent);
    }

    /// <summary>
    /// For a new-zone unlock the jiggle starts at the initial load level, which is the previous
    /// chapter's last level. Otherwise it starts at the node before the initial load level.
    /// </summary>
    public void StartJiggleSequence()
    {
        MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(m_InitialLoadLevel.OverallLevelIndex);
        if (zoneData != null && zoneData.Zone != null)
        {
            if( m_UnlockingNewZone)
                StartCoroutine(zoneData.Zone.JiggleSequence(m_InitialLoadLevel.OverallLevelIndex));
            else
                StartCoroutine(zoneData.Zone.JiggleSequence(m_InitialLoadLevel.OverallLevelIndex - 1));
        }
    }

    /// <summary>
    /// Animates the walk from the previous node to the unlocked one. For a new zone the path runs
    /// from the previous chapter's last node to the first node of the next zone. Otherwise it runs
    /// between consecutive nodes in the current zone. For a new zone the unlock effects start
    /// later, from OnMaxReachedDestination.
    /// </summary>
    public IEnumerator PawWalkSequence()
    {
        MapNode startNode = null;
        MapNode endNode = null;
        if (m_UnlockingNewZone)
        {
            MapZoneRuntimeData startZone = FindZoneOfLevelIndex(m_InitialLoadLevel.OverallLevelIndex);
            if (startZone != null && startZone.Zone != null)
            {
                startNode = startZone.Zone.GetNode(m_InitialLoadLevel.OverallLevelIndex);
            }
            MapZoneRuntimeData endZone = FindZoneOfLevelIndex(m_ProgressLevelIndex);
            if (endZone != null && endZone.Zone != null)
            {
                endNode = endZone.Zone.GetNode(m_ProgressLevelIndex);
            }
        }
        else
        {
            MapZoneRuntimeData zoneData = m_ZoneData[m_CurrentZoneIndex];
            startNode = zoneData.Zone.GetNode(m_InitialLoadLevel.OverallLevelIndex - 1);
            endNode = zoneData.Zone.GetNode(m_InitialLoadLevel.OverallLevelIndex);
        }
        

        if (startNode != null && endNode != null)
        {
            Vector3 to = endNode.transform.position;
            Vector3 from = startNode.transform.position;
            // The path is shortened by m_PawBuffer at both ends, and its length is measured again
            // after trimming.
            Vector3 pathVector = to - from;
            Vector3 pathVectorNormalized = pathVector.normalized;
            from += pathVectorNormalized * m_PawBuffer;
            to -= pathVectorNormalized * m_PawBuffer;
            pathVector = to - from;
            float pathLength = pathVector.magnitude;
            // Perpendicular to the path in the map plane, used to offset paws sideways.
            Vector3 pathNormal = Vector3.Cross(pathVectorNormalized, Vector3.forward);
            // With a trimmed length of 4, 0.5 s between paws and 1 unit spacing, the walk lasts 2
            // s.
            float totalTime = pathLength * m_TimeBetweenPaws / m_SpaceBetweenPaws;

            float startTime = Time.time;
            float endTime = startTime + totalTime;

            float side = m_PawWidth;
            float lastPawShownTime = float.MinValue;
            while (Time.time < endTime)
            {
                float t = (Time.time - startTime) / (endTime - startTime);
                if (m_InstantiatedPortrait != null)
                {
                    // The portrait eases along the untrimmed locator path with quad in/out, while
                    // paws advance linearly.
                    m_InstantiatedPortrait.transform.position = Vector3.Lerp(startNode.PortraitLocator.position, endNode.PortraitLocator.position, ZTweenerEvent.EaseQuadInQuadOut(t));
                }

                // The first loop iteration always places a paw because the last time starts at
                // float.MinValue. After that, paws are placed at most once per m_TimeBetweenPaws.
                if (Time.time - lastPawShownTime >= m_TimeBetweenPaws)
                {
                    // The paw sits at the linear path position, pushed sideways by the alternating
                    // width and lifted by m_PawYOffset.
                    Vector3 pawPosition = from + pathVector * t + pathNormal * side;
                    pawPosition.y += m_PawYOffset;
                    GameObject paw = Instantiate(m_PawPrefab);
                    paw.transform.position = pawPosition;
                    // Each print faces along the path direction.
                    paw.transform.rotation = Quaternion.LookRotation(Vector3.forward, pathVector);
                    side *= -1f;
                    lastPawShownTime = Time.time;
                }
                yield return null;
            }
        }

        if (m_UnlockingNewZone == false)
        {
            StartUnlockVfx();
        }
    }

    /// <summary>
    /// Runs only for same-zone unlocks. It brightens the ribbon up to the initial load level.
    /// </summary>
    public void StartRibbonBrightenSequence()
    {
        if (m_UnlockingNewZone == false)
        {
            MapZoneRuntimeData zoneData = m_ZoneData[m_CurrentZoneIndex];
            if (zoneData != null && zoneData.Zone != null)
            {
                StartCoroutine(zoneData.Zone.RibbonBrightenSequence(m_InitialLoadLevel.OverallLevelIndex));
            }
        }
    }

    /// <summary>
    /// Puts the progress node into its locked state with the unlock effect. The portrait, if any,
    /// is reparented onto that node's locator at zero offset.
    /// </summary>
    public void StartUnlockVfx()
    {
        MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(m_ProgressLevelIndex);
        if (zoneData != null && zoneData.Zone != null)
        {
            zoneData.Zone.SetNodeState(m_ProgressLevelIndex, MapNode.eState.locked, MapNode.eTransitionType.unlockVFX);
            if (m_InstantiatedPortrait != null)
            {
                MapNode node = zoneData.Zone.GetNode(m_ProgressLevelIndex);
                if (node != null)
                {
                    m_InstantiatedPortrait.transform.SetParent(node.PortraitLocator, false);
                    m_InstantiatedPortrait.transform.localPosition = Vector3.zero;
                }
            }
        }
    }

    /// <summary>
    /// Sets the progress node to unlocked with no transition effect, provided its zone is loaded.
    /// </summary>
    public void VisuallyUnlockNextNode()
    {
        MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(m_ProgressLevelIndex);
        if (zoneData != null && zoneData.Zone != null)
        {
            zoneData.Zone.SetNodeState(m_ProgressLevelIndex, MapNode.eState.unlocked, MapNode.eTransitionType.none);
        }
    }

    /// <summary>
    /// Sets the progress node to active with no transition effect, provided its zone is loaded.
    /// </summary>
    public void StartActiveVfx()
    {
        MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(m_ProgressLevelIndex);
        if (zoneData != null && zoneData.Zone != null)
        {
            zoneData.Zone.SetNodeState(m_ProgressLevelIndex, MapNode.eState.active, MapNode.eTransitionType.none);
        }
    }

    public void OnMaxReachedDestination()
    {
        // For a new-zone unlock, the unlock effects wait until Max arrives in the new zone instead
        // of following the paw walk.
        if (m_UnlockingNewZone)
        {
            StartUnlockVfx();
        }
    }

    /// <summary>
    /// Ends the unlock sequence. It clears both flags, which also releases the wait loop in
    /// InitialZoneLoaded, and frees the camera. It then queues a character unlock popup if this
    /// level introduces a pet the player has not seen.
    /// </summary>
    public void OnLevelUnlockSequenceFinished()
    {
        m_UnlockingNewLevel = false;
        m_UnlockingNewZone = false;
        UnlockCamera();

        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        LevelRuntime nextLevelRuntime = playerProgress.GetFurthestUnlockedLevel();
        string characterId = nextLevelRuntime.SceneResources.m_Character;

        if (!HasSeenPetUnlock(characterId))
        {
            if (nextLevelRuntime.Tuning.IsCharacterIntroducedInLevel)
            {
                GameObject ppp = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.CharacterUnlock);
                UICharacterUnlockDialog dialog = ppp.GetComponent<UICharacterUnlockDialog>();
                dialog.Init(nextLevelRuntime.SceneResources.m_CharacterSprite, nextLevelRuntime.SceneResources.m_CharacterSpriteMaterial,
                    "#Pet_" + characterId + "_Name", "#Unlock_Description_" + characterId);
                // The pet is recorded as seen, so the popup appears only once per character.
                MarkPetSeen(characterId);
            }
        }
    }

    /// <summary>
    /// Returns the world position of the level's node, or the zero vector when its zone is not
    /// loaded.
    /// </summary>
    public Vector3 GetLevelPosition(int levelIndex)
    {
        MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(levelIndex);
        if (zoneData != null && zoneData.Zone != null)
        {
            return zoneData.Zone.GetNodePosition(levelIndex);
        }
        return Vector3.zero;
    }

    public void LockCameraOnMax()
    {
        m_CameraLockedToMax = true;
    }

    public void UnlockCamera()
    {
        m_CameraLockedToMax = false;
    }

    public bool CameraCanMove()
    {
        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        // The camera may move only after initialisation, outside a screen wipe, and once Max
        // exists.
        return m_Initialized && uiGlobal != null && !uiGlobal.inWipe && m_InstantiatedMax != null;
    }

    public bool PlayerCanMoveCamera()
    {
        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        // Player dragging additionally requires no zone transition, no unlock, no modal or popup,
        // an idle Max without a pending fetch tutorial, and no tutorial mode.
        return CameraCanMove()
            && !m_RoomTransitionInProgress
            && !m_UnlockingNewLevel
            && !uiGlobal.isModalDialogActive()
            && Singleton<UIPopupManager>.Instance.IsPopupShowing() == false
            && (m_InstantiatedMax == null || ((m_InstantiatedMax.IsIdle && !m_InstantiatedMax.FetchFtuePending)))
            && !uiGlobal.isInFTUE();
    }

    private bool HasSeenPetUnlock(string petName)
    {
        // Seeding runs first so the default pet counts as already seen.
        InitializePetUnlocks();

        PlayerStateDTO playerState = zCurrentUser.instance.GetPlayerStateDTO();

        return playerState.PetUnlocksSeen.Contains(petName);
    }

    private void MarkPetSeen(string petName)
    {
        InitializePetUnlocks();
        PlayerStateDTO playerState = zCurrentUser.instance.GetPlayerStateDTO();
        playerState.PetUnlocksSeen.Add(petName);
    }

    private void InitializePetUnlocks()
    {
        PlayerStateDTO playerState = zCurrentUser.instance.GetPlayerStateDTO();
        // An empty list gets Max added, so the starting character never triggers an unlock popup.
        if (playerState.PetUnlocksSeen.Count == 0)
            playerState.PetUnlocksSeen.Add("Max");
    }

    /// <summary>
    /// Applies the alpha to the nodes of every loaded zone and to each registered chest. Zones that
    /// are not loaded are skipped.
    /// </summary>
    private void SetFadeLevel(float alpha)
    {
        if (m_ZoneData != null)
        {
            for (int i = 0; i < m_ZoneData.Length; ++i)
            {
                if (m_ZoneData[i] != null && m_ZoneData[i].State == LoadingState.Loaded)
                {
                    m_ZoneData[i].Zone.SetNodesAlpha(alpha);
                }
            }
        }
        if (m_TreasureChests != null)
        {
            for (int i = 0; i < m_TreasureChests.Count; ++i)
            {
                if (m_TreasureChests[i] != null)
                {
                    m_TreasureChests[i].SetAlpha(alpha);
                }
            }
        }
    }

    /// <summary>
    /// Drains every queued move event. Each event's world x delta is measured from the previous
    /// position, so the returned value is only the last event's velocity. A finger moving 0.1 world
    /// units left in a 1/60 s frame gives +6, which moves the camera right.
    /// </summary>
    private float GetCameraVelocityFromInput(float deltaTime)
    {
        float velocity = 0.0f;
        while (m_MoveQueue.Count > 0)
        {
            InputMoveEvent moveEvent = m_MoveQueue.Dequeue();
            InputTracker.PosTime posTime = moveEvent.posTime;
            if (posTime != null)
            {
                // Convert screen space to viewport space
                Vector2 viewport = InputTracker.Get.ScreenToRatio(posTime.m_vPos);
                Vector3 viewportLastFrame = new Vector3(m_LastFrameMouseRatio.x, m_LastFrameMouseRatio.y, kDistanceFromCamera);
                Vector3 worldLastFrame = m_MapCamera.ViewportToWorldPoint(viewportLastFrame);
                Vector3 viewportCurrentFrame = new Vector3(viewport.x, viewport.y, kDistanceFromCamera);
                Vector3 worldThisFrame = m_MapCamera.ViewportToWorldPoint(viewportCurrentFrame);

                m_LastFrameMouseRatio = viewport;

                // Velocity = distance / time
                velocity = (worldLastFrame.x - worldThisFrame.x) / deltaTime;
            }
        }
        return velocity;
    }

    /// <summary>
    /// Clamps speed, ignores moves below the minimum distance, and clamps the new x to the camera
    /// limits. Hitting a limit stops movement and requests a download of the neighbouring zone.
    /// </summary>
    private void MoveCamera(float velocity, float deltaTime)
    {
        if (velocity > m_MaxCameraSpeed)
        {
            velocity = m_MaxCameraSpeed;
        }
        if (velocity < -m_MaxCameraSpeed)
        {
            velocity = -m_MaxCameraSpeed;
        }
        if (Mathf.Abs(velocity * deltaTime) > kMinCameraMoveDistance)
        {
            float x;
            x = m_MapCamera.transform.position.x + velocity * deltaTime;

            if (x > m_MaxCameraX)
            {
                x = m_MaxCameraX;
                velocity = 0.0f;
                OnCameraStoppedMoving();
            }
            if (x < m_MinCameraX)
            {
                x = m_MinCameraX;
                velocity = 0.0f;
                OnCameraStoppedMoving();
            }

            m_MapCamera.transform.position = new Vector3(x, m_MapCamera.transform.position.y, m_MapCamera.transform.position.z);
            // Pinned at the left limit, the previous zone is downloaded. The next zone is
            // downloaded only when it is unlocked.
            if (m_CurrentZoneIndex > 0 && x <= m_MinCameraX)
            {
                if (m_ZoneData[m_CurrentZoneIndex - 1].State == LoadingState.Unloaded || m_ZoneData[m_CurrentZoneIndex - 1].State == LoadingState.Downloading)
                {
                    StartCoroutine(DownloadZone(m_CurrentZoneIndex - 1));
                }
            }
            if (m_CurrentZoneIndex + 1 <= m_HighestUnlockedZone && x >= m_MaxCameraX)
            {
                if (m_ZoneData[m_CurrentZoneIndex + 1].State == LoadingState.Unloaded || m_ZoneData[m_CurrentZoneIndex + 1].State == LoadingState.Downloading)
                {
                    StartCoroutine(DownloadZone(m_CurrentZoneIndex + 1));
                }
            }

        }
    }

    /// <summary>
    /// Event listeners are scoped to the using block, so failures are only caught during this
    /// download. If the zone is Unloaded, a blocking load starts. If it is then Downloading, either
    /// a storage error is raised, or a modal loading bar blocks until the download ends or fails.
    /// </summary>
    private IEnumerator DownloadZone(int zoneIndex)
    {
        m_DownloadFailed = false;
        using (new ZEventBank(
                ZEventBank.Listener<FileSaveFailedEvent>(_ => { m_DownloadFailed = true; }),
                ZEventBank.Listener<UINetworkLost.Cancelled>(_ => { m_DownloadFailed = true; })
            ))
        {
            if (m_RoomTransitionInProgress == false && zoneIndex >= 0 && zoneIndex < m_ZoneData.Length)
            {
                if (m_ZoneData[zoneIndex].State == LoadingState.Unloaded)
                {
                    StartCoroutine(m_ZoneData[zoneIndex].StartAsyncLoad(DownloadFlags.Blocking, true));
                }
                // A coroutine started above runs synchronously up to its first yield, so the state
                // may already be Downloading here.
                bool isDownloading = m_ZoneData[zoneIndex].State == LoadingState.Downloading;
                if (isDownloading == true)
                {
                    // check for eventual Storage write errors
                    if (FileUtils.StorageWriteError || DLCCache.Failures != DLCCache.FailureTypes.None)
                    {
                        // Picks one of two result codes for the save failure event, depending on
                        // whether the cache reported running out of storage.
                        bool outOfStorage = (DLCCache.Failures & DLCCache.FailureTypes.OutOfStorage) != 0;
                        int hresult = outOfStorage ? 112 : 134152392;
                        ZEventSystem.Raise(new FileSaveFailedEvent(null, hresult, false));

                        // Failure flags are cleared after being reported, so the next attempt does
                        // not report them again.
                        DLCCache.Failures = DLCCache.FailureTypes.None;
                    }
                    else
                    {
                        // Marks a transition so Update starts no zone change and the player cannot
                        // drag while the loading bar is up.
                        m_RoomTransitionInProgress = true;
                        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
                        IAssetBundleSystem bundleSys = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
                        bundleSys.InProgressDownloadsPriorityChange(DownloadFlags.Blocking);
                        bundleSys.TakeDownloadSnapshot(false);
                        GameObject loadingBarPopup = uiGlobal.showModalDialog(Singleton<UIPopupManager>.Instance.GetPrefab(UIDialogType.DownloadInProgress));
                        loadingBarPopup.GetComponent<LoadingBar>().Setup(bundleSys.SnapshotDownloadProgress);
                        bundleSys.RetryDownloads(DownloadFlags.Blocking);
                        uiGlobal.pushPopup(loadingBarPopup, false);

                        bool raisedNoNetwork = false;
                        // The loop polls once per frame until the zone leaves Downloading or a
                        // listener flags a failure.
                        while (m_ZoneData[zoneIndex].State == LoadingState.Downloading && !m_DownloadFailed)
                        {
                            
                            DLCCache.NetworkAvailabilityCheck flag = DLCCache.NetworkAvailabilityCheck.IgnoreCellDataFlag;
                            // The cellular data flag is ignored unless the cache says cell network
                            // permission is needed.
                            if (DLCCache.NeedCellNetworkPermission)
                            {
                                flag = DLCCache.NetworkAvailabilityCheck.Default;
                            }

                            bool networkAvailable = DLCCache.IsNetworkAvailable(flag);
                            if (!networkAvailable)
                            {
                                // While offline, the loading bar is removed and a no-network event
                                // is raised, only once per outage.
                                if (!raisedNoNetwork)
                                {
                                    uiGlobal.removeModalDialog(loadingBarPopup, true);
                                    loadingBarPopup = null;
                                    ZEventSystem.Raise(new NetworkNotAvailableEvent(DLCCache.UseCellularNetwork));
                                    raisedNoNetwork = true;
                                }
                            }
                            else if(raisedNoNetwork)
                            {
                                //this means that we raised no network, the downloads stopped. Since its back up, we should show the loading bar again.
                                loadingBarPopup = uiGlobal.showModalDialog(Singleton<UIPopupManager>.Instance.GetPrefab(UIDialogType.DownloadInProgress));
                                bundleSys.TakeDownloadSnapshot(false);
                                loadingBarPopup.GetComponent<LoadingBar>().Setup(bundleSys.SnapshotDownloadProgress);
                                uiGlobal.pushPopup(loadingBarPopup, false);
                                raisedNoNetwork = false;
                            }
                            yield return null;
                        }
                        m_RoomTransitionInProgress = false;
                        if (loadingBarPopup != null)
                        {
                            uiGlobal.removeModalDialog(loadingBarPopup, true);
                            loadingBarPopup = null;
                        }

                    }
                }
            }
        }

        if (m_DownloadFailed == true)
        {
            m_ZoneData[zoneIndex].State = LoadingState.Unloaded;
        }

        yield break;
    }

    /// <summary>
    /// Chooses the level and zone to open on, detects a fresh unlock, builds per-chapter zone data
    /// and dividers, and downloads the current zone. It then waits for the load, starts
    /// InitialZoneLoaded, and preloads neighbours.
    /// </summary>
    private IEnumerator LoadInitialZone()
    {
        IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        m_InitialLoadLevel = game.SelectedLevelRuntime;
        // Challenge levels are shown at the last level of their chapter.
        if (m_InitialLoadLevel.IsChallengeLevel)
            m_InitialLoadLevel = m_InitialLoadLevel.ContainingChapter.LastLevel;

        LevelRuntime unlockedLevel = playerProgress.GetFurthestUnlockedLevel();
        int highestLevelIndex = unlockedLevel.MapNodeIndex;
        m_HighestUnlockedZone = unlockedLevel.ContainingChapter.ChapterIndex;

        m_ProgressLevelIndex = unlockedLevel.OverallLevelIndex;

        // The previous stop is read before being overwritten. A progress index exactly one past it
        // (7 then 8) means a level was just unlocked, and the unlock animation is only played when
        // the network is available.
        int nLastMapStop = ZUserKeys.GetInt("LastMovedToMapStop", 0);
        zCurrentUser.instance.setInt("LastMovedToMapStop", m_ProgressLevelIndex, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Initial Zone Loaded (Saga map load)");

        if (DLCCache.IsNetworkAvailable(DLCCache.NetworkAvailabilityCheck.Default) && m_ProgressLevelIndex == nLastMapStop + 1)
        {
            // unlocking a new level...both icons will start out locked so that there isn't a visual advantage
            // for connecting.

            m_UnlockingNewLevel = true;

            // An unlocked first level of a chapter (other than level 0) means a new zone. The map
            // then opens on the last level of the previous chapter.
            if (unlockedLevel.OverallLevelIndex > 0 && unlockedLevel.IsFirstLevelInChapter)
            {
                // unlocking a new zone
                m_UnlockingNewZone = true;
                m_InitialLoadLevel = playerProgress.GetLevelFromOverallIndex(unlockedLevel.OverallLevelIndex-1, true);
            }
            else
            {
                // unlocking a new level
                m_InitialLoadLevel = unlockedLevel;
            }
        }

        // Event levels, and levels beyond the highest unlocked zone, fall back to the furthest
        // unlocked level.
        if (m_InitialLoadLevel.IsOrangeThroneEventLevel || m_InitialLoadLevel.ContainingChapter.ChapterIndex > m_HighestUnlockedZone)
        {
            m_InitialLoadLevel = unlockedLevel;
        }

        m_CurrentZoneIndex = m_InitialLoadLevel.ContainingChapter.ChapterIndex;

        IChaseManager chaseManager = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager>();
        // The chase check runs once per session, guarded by the manager's own flag.
        if (!chaseManager.HasCheckedForChaseOnLoad)
        {
            chaseManager.HasCheckedForChaseOnLoad = true;
            chaseManager.CheckForChaseStart();
        }
        chaseManager.DetermineIfMaxShouldPointOutObject(m_CurrentZoneIndex);

        int currentNodeCount = 0;
        m_ZoneData = new MapZoneRuntimeData[playerProgress.Chapters.Count];
        // Clamps the current zone index now that the zone array length is known.
        CheckCurrentZoneBounds();
        int nodesToNextZone = 0;
        for (int i = 0; i < playerProgress.Chapters.Count; ++i)
        {
            ChapterRuntime chapterRuntime = playerProgress.Chapters[i];
            int zoneNodeCount = chapterRuntime.NodeCount;
            MapZoneConfig.MapZoneData zoneData = ConfigAsset<MapZoneConfig>.Instance.GetMapZoneData(chapterRuntime.Tuning.ZoneType);
            if (zoneData == null)
            {
                StaticLogEmitter.Error(LogGroups.Game, "SagaMap", "LoadInitialZone", "No MapZoneData found for {0}", chapterRuntime.Tuning.ZoneType);
            }

            if (m_HighestUnlockedZone == i)
            {
                // Nodes left in the highest chapter. Highest index 18 in a chapter starting at 10
                // with 12 nodes leaves 4, which is within a margin of 5, so the next zone is
                // preloaded.
                nodesToNextZone = currentNodeCount + chapterRuntime.NodeCount - highestLevelIndex;
                if (!chapterRuntime.HasViralGate)
                {
                    // The highest unlocked chapter without a viral gate gets one extra node slot
                    // for the end-of-content gate.
                    ++zoneNodeCount;
                    //handle adding the end content gate here before the zone has actually been loaded and constructed.
                }
            }

            // Each zone covers an inclusive node range. With chapters of 10 and 12 where the
            // second is highest and ungated, zone 0 spans 0 to 9 and zone 1 spans 10 to 22.
            m_ZoneData[i] = new MapZoneRuntimeData(i, zoneData.m_SagaMapAsset, currentNodeCount, currentNodeCount + zoneNodeCount - 1);

            currentNodeCount += chapterRuntime.NodeCount;
        }

        if (!DLCCache.IsNetworkAvailable(DLCCache.NetworkAvailabilityCheck.IgnoreCellDataFlag))
        {
            // When offline, steps back to the nearest available zone, never below zone 0.
            while (m_CurrentZoneIndex > 0 && !m_ZoneData[m_CurrentZoneIndex].IsAvailable)
            {
                m_CurrentZoneIndex = Mathf.Max(0, m_CurrentZoneIndex - 1);
            }
        }

        m_ZoneDividers = new ZoneDivider[playerProgress.Chapters.Count + 1];
        for (int i = 0; i < m_ZoneDividers.Length; ++i)
        {
            GameObject go = Prefabber.Build(m_ZoneDividerPrefab, transform, true);
            // Dividers are parked far off to the left until ZoneLoaded moves them to zone edges.
            go.transform.position = new Vector3(-1000f, go.transform.position.y, go.transform.position.z);

            m_ZoneDividers[i] = go.GetComponent<ZoneDivider>();
            if (m_ZoneDividers[i] != null)
            {
                m_ZoneDividers[i].LeftStencil.material.SetInt(s_StencilRefPropertyID, s_StartingStencilValue + i - 1);
                m_ZoneDividers[i].RightStencil.material.SetInt(s_StencilRefPropertyID, s_StartingStencilValue + i);
            }
        }

        // DownloadZone may return while the zone is still loading, so the loop below waits for the
        // Loaded state.
        yield return StartCoroutine(DownloadZone(m_CurrentZoneIndex));
        // since this is async...it's not guaranteed to actually be here when this line is reached...wait for it if not.
        while (m_ZoneData[m_CurrentZoneIndex].State != LoadingState.Loaded)
        {
            yield return null;
        }

        // Not awaited. The neighbour preloads below start while InitialZoneLoaded waits for the
        // screen wipe.
        StartCoroutine(InitialZoneLoaded());

        // Start loading the next zone
        //if the next zone is unlocked or the chapter is coming up, download it.
        if (m_CurrentZoneIndex + 1 < m_ZoneData.Length)
        {
            // The next zone is preloaded when it is already unlocked, or when the player is within
            // the preload margin of reaching it.
            if (m_CurrentZoneIndex + 1 <= HighestUnlockedZone || nodesToNextZone <= m_ChapterPreloadMargin)
            {
                //show network warning if we are getting a new bundle
                bool promptOnNoNetwork = false;
                // The player is prompted only when a network exists but cellular use still needs
                // permission.
                if (DLCCache.IsNetworkAvailable(DLCCache.NetworkAvailabilityCheck.IgnoreCellDataFlag) && DLCCache.NeedCellNetworkPermission && !DLCCache.UseCellularNetwork)
                {
                    promptOnNoNetwork = true;
                }
                StartCoroutine(m_ZoneData[m_CurrentZoneIndex + 1].StartAsyncLoad(DownloadFlags.None, promptOnNoNetwork));
            }
        }

        // Start loading the previous zone
        if (m_CurrentZoneIndex > 0)
        {
            StartCoroutine(m_ZoneData[m_CurrentZoneIndex - 1].StartAsyncLoad(DownloadFlags.None, false));
        }

        SetupRoadsideRewardAudio(m_CurrentZoneIndex);
    }

    /// <summary>
    /// Called when a zone finishes loading. With no loaded neighbour the zone sits at the origin
    /// and all dividers are parked. With only a loaded right neighbour, its right edge meets that
    /// neighbour's left edge. With a loaded left neighbour, its left edge meets that neighbour's
    /// right edge. A left offset 0 with MaxX 20 and this MinX -15 gives offset 35.
    /// </summary>
    public void ZoneLoaded(int index)
    {
        m_ZoneData[index].LoadedPrefab.transform.SetParent(transform, true);
        if (index == 0 || m_ZoneData[index - 1].Zone == null)
        {
            if (index == m_ZoneData.Length - 1 || m_ZoneData[index + 1].Zone == null)
            {
                m_ZoneData[index].Zone.OffsetTransform.transform.position = new Vector3(0f, 0f, m_ZoneData[index].LoadedPrefab.transform.position.z);
                for (int i = 0; i < m_ZoneDividers.Length; ++i)
                {
                    if (m_ZoneDividers[i] != null)
                    {
                        m_ZoneDividers[i].transform.position = new Vector3(-1000f, m_ZoneDividers[i].transform.position.y, m_ZoneDividers[i].transform.position.z);
                    }
                }
            }
            else
            {
                //solo chapter with one ViralGate
                m_ZoneData[index].Zone.OffsetTransform.position = new Vector3(m_ZoneData[index + 1].Zone.OffsetTransform.position.x + m_ZoneData[index + 1].Zone.MinXExtent - m_ZoneData[index].Zone.MaxXExtent, 0, m_ZoneData[index + 1].Zone.OffsetTransform.position.z);
            }
        }
        else if (index > 0 && m_ZoneData[index - 1].Zone != null)
        {
            m_ZoneData[index].Zone.OffsetTransform.position = new Vector3(m_ZoneData[index - 1].Zone.OffsetTransform.position.x + m_ZoneData[index - 1].Zone.MaxXExtent - m_ZoneData[index].Zone.MinXExtent, 0, m_ZoneData[index - 1].Zone.OffsetTransform.position.z);
        }
        else
        {
            StaticLogEmitter.Error(LogGroups.Game, "SagaMap", "ZoneLoaded", "ZoneData[{0}].Zone is null in SagaMap.ZoneLoaded", index.ToString());
        }

        // put the entire zone map in the next stencil layer
        foreach (Renderer mf in m_ZoneData[index].Zone.gameObject.GetComponentsInChildren<Renderer>())
        {
            foreach (Material mat in mf.materials)
            {
                mat.SetInt(s_StencilRefPropertyID, s_StartingStencilValue + index);
            }
        }

        if (index + 1 < m_ZoneDividers.Length)
        {
            ZoneDivider divider = m_ZoneDividers[index + 1];
            divider.transform.position = new Vector3(m_ZoneData[index].MaxXExtent, divider.transform.position.y, divider.transform.position.z);
            // The left stencil spans half the zone width and sits a quarter width left of the
            // divider. A 40 unit zone gives scale 20 at local x -10.
            divider.LeftStencil.transform.localScale = new Vector3((m_ZoneData[index].Zone.MaxXExtent - m_ZoneData[index].Zone.MinXExtent) * 0.5f, divider.LeftStencil.transform.localScale.y, divider.LeftStencil.transform.localScale.z);
            divider.LeftStencil.transform.localPosition = new Vector3((m_ZoneData[index].Zone.MaxXExtent - m_ZoneData[index].Zone.MinXExtent) * -0.25f, divider.LeftStencil.transform.localPosition.y, divider.LeftStencil.transform.localPosition.z);
        }

        if (index >= 0)
        {
            ZoneDivider divider = m_ZoneDividers[index];
            // The divider at this zone's left edge gets its right stencil sized and offset to
            // cover this zone's side.
            divider.RightStencil.transform.localScale = new Vector3((m_ZoneData[index].Zone.MaxXExtent - m_ZoneData[index].Zone.MinXExtent) * 0.5f, divider.RightStencil.transform.localScale.y, divider.RightStencil.transform.localScale.z);
            divider.RightStencil.transform.localPosition = new Vector3((m_ZoneData[index].Zone.MaxXExtent - m_ZoneData[index].Zone.MinXExtent) * 0.25f, divider.RightStencil.transform.localPosition.y, divider.RightStencil.transform.localPosition.z);
            divider.transform.position = new Vector3(m_ZoneData[index].MinXExtent, divider.transform.position.y, divider.transform.position.z);
        }
    }

    /// <summary>
    /// Reveals hidden levels when the progress level is not yet available. Outside an unlock, and
    /// once the tutorial has been seen, it marks the progress node active and places the portrait,
    /// but only if that node lives in the zone just loaded. It always recomputes the camera limits.
    /// </summary>
    public void PostZoneLoadSetup(int index)
    {
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        LevelRuntime nextUnlockedLevelRuntime = playerProgress.GetLevelFromOverallIndex(m_ProgressLevelIndex, false);
        if (nextUnlockedLevelRuntime != null)
        {
            if (!nextUnlockedLevelRuntime.IsAvailable)
            {
                playerProgress.ShowHiddenLevels();
            }

            if (m_UnlockingNewLevel == false && zCurrentUser.instance.getBool("HasSeenLevel1FTUE", false, UserDataStore.LocalAndServer) == true)
            {
                MapZoneRuntimeData ourZone = FindZoneOfLevelIndex(m_ProgressLevelIndex);

                if (ourZone.SetIndex == index)    // already loaded...show as normal...in case it's already loaded.
                {
                    MapNode node = m_ZoneData[index].Zone.GetNode(m_ProgressLevelIndex);
                    if (node != null)
                    {
                        node.SetState(MapNode.eState.active);
                        CreatePlayerPortrait(node);
                    }
                }
            }
        }
        UpdateCamLimits();
    }

    private void CreatePlayerPortrait(MapNode node)
    {
        if (node != null)
        {
            // The portrait is built under the node's locator and then reparented without keeping
            // world position, so it sits at the locator's local origin.
            m_InstantiatedPortrait = Prefabber.Build(m_PortraitPrefab, node.PortraitLocator, true);
            if (m_InstantiatedPortrait != null)
            {
                m_InstantiatedPortrait.transform.SetParent(node.PortraitLocator, false);
            }
            else
            {
                m_InstantiatedPortrait = Prefabber.Build(m_PortraitPrefab, node.PortraitLocator, true);
            }

            SetupPlayerPortrait();
        }
    }

    /// <summary>
    /// Fills the portrait's icon with the logged-in user's profile picture, provided the portrait
    /// and its icon component exist.
    /// </summary>
    private void SetupPlayerPortrait()
    {
        if (m_InstantiatedPortrait != null)
        {
            UIFacebookIcon icon = m_InstantiatedPortrait.GetComponent<UIFacebookIcon>();
            if (icon != null)
            {
                IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
                icon.Setup(facebook.GetProfilePicture(facebook.LoggedInUser));
            }
        }
    }

    /// <summary>
    /// Registers a chest for fading, and refreshes the waiting-reward sound for the current zone.
    /// </summary>
    public void Register(UIMapReward mapReward)
    {
        m_TreasureChests.Add(mapReward);
        SetupRoadsideRewardAudio(m_CurrentZoneIndex);
    }

    /// <summary>
    /// Runs after the first zone loads. It counts map entries, spawns Max and the HUD, and waits
    /// for the screen wipe before enabling camera movement. It then handles either an unlock, the
    /// first-time tutorial or a normal return, shows load-time dialogs, and finally opens the next
    /// round popup or snaps the camera.
    /// </summary>
    private IEnumerator InitialZoneLoaded()
    {
        IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

        yield return null;
        int nCount = ZUserKeys.GetInt("MapEnterCount", 0);
        nCount++;

        ZUserKeys.SetInt("MapEnterCount", nCount);
        ZUserKeys.Save();
        ZEventSystem.Raise(new EnterMapEvent());
        SetupMax();
        yield return null;

        m_pUnityHUD = UIPrefabber.Build(m_UnityMapHUD, (GameObject)null);
        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        ChapterRuntime activeGateChapter = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetCurrentActiveViralGateChapter();

        // With no wipe active the wait is skipped. Otherwise WipeDoneEvent sets the flag.
        m_ScreenWipeFinished = !uiGlobal.inWipe;
        ZEventSystem.Raise(new DismissScreenWipe());          // will no-op if there's not one

        while (!m_ScreenWipeFinished)
        {
            yield return null;
        }

        m_Initialized = true;

        int nextLevelIndex = 0;
        bool snapToNode = true;
        bool inFTUE = false;

        if (m_UnlockingNewLevel)
        {
            MapZone currentZone = m_ZoneData[m_CurrentZoneIndex].Zone;
            MapNode initialLoadNode = m_ZoneData[m_CurrentZoneIndex].Zone.GetNode(m_InitialLoadLevel.OverallLevelIndex);
            if (initialLoadNode != null)
            {
                CreatePlayerPortrait(initialLoadNode);
            }

            // During an unlock the camera starts on the initial load node and is not re-snapped
            // later.
            nextLevelIndex = m_ProgressLevelIndex;

            SnapToMapNode(m_InitialLoadLevel.OverallLevelIndex);
            snapToNode = false;

            if (m_UnlockingNewZone)
            {
                MapZone nextZone = m_ZoneData[m_CurrentZoneIndex + 1].Zone;
                // The next zone's preload was started by LoadInitialZone, so this waits for its
                // zone component and node positions before walking Max there.
                while (nextZone == null)
                {
                    yield return null;
                    nextZone = m_ZoneData[m_CurrentZoneIndex + 1].Zone;
                }

                Vector3 nextZonePosition;
                var positions = nextZone.orderedTrans;
                while (positions == null || positions.Count <= 0)
                {
                    yield return null;
                    positions = nextZone.orderedTrans;
                }
                nextZonePosition = positions[0];

                initialLoadNode = currentZone.GetNode(m_InitialLoadLevel.OverallLevelIndex);
                // The previous node shows its stars while the new node stays locked, until the
                // unlock effects run.
                initialLoadNode.SetState(MapNode.eState.unlocked, MapNode.eTransitionType.presentStars);

                nextZone.SetNodeState(m_ProgressLevelIndex, MapNode.eState.locked, MapNode.eTransitionType.none);
                m_InstantiatedMax.WalkToXPosition(nextZonePosition.x);

                LockCameraOnMax();
            }
            else
            {
                initialLoadNode = currentZone.GetNode(m_InitialLoadLevel.OverallLevelIndex - 1);
                initialLoadNode.SetState(MapNode.eState.unlocked, MapNode.eTransitionType.presentStars);
                currentZone.SetNodeState(m_InitialLoadLevel.OverallLevelIndex, MapNode.eState.locked, MapNode.eTransitionType.none);
            }

            if (m_InstantiatedPortrait != null)
            {
                m_InstantiatedPortrait.transform.SetParent(initialLoadNode.PortraitLocator, false);
            }

            // Holds until OnLevelUnlockSequenceFinished clears the flag, so dialogs and snapping
            // below wait for the unlock animation.
            while (m_UnlockingNewLevel)
            {
                yield return null;
            }

        }
        else if (!zCurrentUser.instance.getBool("HasSeenLevel1FTUE", false, UserDataStore.LocalAndServer) && !Singleton<ConfigManager>.Instance.HasFlag(DebugFlags.SkipTutorial))
        {
            // Tutorial path. The camera starts on the third node from the end of zone 0 and locks
            // onto Max while he walks to the first node. After his wag the camera frees, tutorial
            // mode is forced, and the dialog and a pointer arrow on node 0 appear.
            uiGlobal.SetHudIsClickable(false);

            //this is the FTUE
            inFTUE = true;

            CenterCameraOnPosition(m_ZoneData[0].Zone.orderedTrans[m_ZoneData[0].Zone.orderedTrans.Count - 3]);

            m_InstantiatedMax.Reset();
            LockCameraOnMax();

            m_InstantiatedMax.WalkToXPosition(m_ZoneData[0].Zone.orderedTrans[0].x);

            while (m_InstantiatedMax.IsWalkingToTarget)
            {
                yield return null;
            }

            m_InstantiatedMax.TriggerFTUEWag();

            UnlockCamera();
            CenterCameraOnPosition(m_ZoneData[0].Zone.orderedTrans[0]);
            uiGlobal.forceInFTUE(true);

            GameObject ftueDialogInstance = UIPrefabber.Build(m_FtueDialogPrefab, (GameObject)null);

            // Tracked so OnDestroy destroys the dialog with the map.
            m_GameObjects.Add(ftueDialogInstance);

            UISimpleDialog dialog = ftueDialogInstance.GetComponent<UISimpleDialog>();
            dialog.Init(null, m_FtueTextKey);

            MapNode node = m_ZoneData[m_CurrentZoneIndex].Zone.GetNode(nextLevelIndex);
            if (node != null)
            {
                node.ShowFtueArrow(true);
            }
        }
        else if (activeGateChapter != null)
        {
            // With an active viral gate, the target is the gated chapter's last level.
            nextLevelIndex = activeGateChapter.LastLevelIndex;
        }
        else if (game.SelectedLevelRuntime.OverallLevelIndex == m_ProgressLevelIndex)
        {
            //this is the case where we win and the destination node and the player node are the same, and the map loads before server returns. We want the dialog to appear.
            nextLevelIndex = game.SelectedLevelRuntime.OverallLevelIndex;
        }
        else
        {
            // this is the most likely scenario
            nextLevelIndex = game.SelectedLevelRuntime.OverallLevelIndex + 1;
        }

        if (m_InstantiatedMax.FetchFtuePending)
        {
            m_InstantiatedMax.StartFetchFTUE();
        }

        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        // Focus only, with no next round popup, when there is no further available level, the
        // chase needs Max to point something out, or the tutorial is running.
        if (nextLevelIndex >= playerProgress.GetTotalAvailableLevelCount() || SubsystemContainerSingleton<GameSystems>.Get<IChaseManager>().NeedMaxPointOut || SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().isInFTUE())
        {
            uiGlobal.PostRoundMapBehavior = PostRoundMapBehavior.FocusOnNode;
        }

        ShowOrangeThroneEndedEventIfNeeded();

        IDialogManager dialogManager = SubsystemContainerSingleton<GameSystems>.Get<IDialogManager>();
        IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
        IIAPManager iapManager = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>();
        if (dialogManager != null)
        {
            // On the first map load of the session only the OnLoad dialogs are shown, and pending
            // purchases are recovered.
            if (!dialogManager.OnLoadShown)
            {
                dialogManager.OnLoadShown = true;
                // Show dialogs with an OnLoad trigger.
                dialogManager.ShowDialogPopups(DialogConfig.SurfaceMomentType.OnLoad);
                if (iapManager != null)
                {
                    iapManager.RecoverTransactionsAtStartup();
                }
            }
            else
            {
                // On later loads the trigger flags are combined. A winning streak of 2 with 0
                // lives shows dialogs for SagaMapLoad, RoundWin and OutOfEnergy.
                DialogConfig.SurfaceMomentType triggeredSurfaceMoments = DialogConfig.SurfaceMomentType.SagaMapLoad;

                if (playerProgress.RoundHistory.GetWinningStreak() > 0)
                {
                    triggeredSurfaceMoments |= DialogConfig.SurfaceMomentType.RoundWin;
                }

                if (playerLives.lives == 0)
                {
                    triggeredSurfaceMoments |= DialogConfig.SurfaceMomentType.OutOfEnergy;
                }

                // Show dialogs with a SagaMapLoad trigger.
                dialogManager.ShowDialogPopups(triggeredSurfaceMoments);
            }
        }

        if (uiGlobal.PostRoundMapBehavior == PostRoundMapBehavior.OpenNextRoundScreen)
        {
            if (activeGateChapter != null)
            {
                SnapToViralGate();
                //opening the viral gate after the camera has moved over
                yield return new WaitForSeconds(2.5f);
                //Open the viral gate.
                OpenViralGatePopup();
            }
            else
            {
                // Open the "next round" popup.
                OpenNextLevelPopup(nextLevelIndex);
                SnapToMapNode(nextLevelIndex);
            }
        }
        else if (!inFTUE)
        {
            if (activeGateChapter != null)
            {
                SnapToViralGate();
            }
            else
            {
                // Otherwise the camera centres on the level just played, unless an unlock already
                // positioned it.
                int lastPlayedLevel = game.SelectedLevelRuntime.OverallLevelIndex;
                // Center the camera on the last played level otherwise.
                if (snapToNode)
                {
                    SnapToMapNode(lastPlayedLevel);
                }
            }
        }

        // Reset our PostRoundMapBehavior back to the default.
        uiGlobal.PostRoundMapBehavior = PostRoundMapBehavior.FocusOnNode;

        // Starts or stops the automated playthrough according to the test setup.
        this.CheckSimStart(TestSetup.SimSetup.m_SimulationType == TestSetup.SimulationType.NormalPlaythrough);
    }

    private void ShowOrangeThroneEndedEventIfNeeded()
    {
        IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
        if (orangeThroneSystem != null)
        {
            if(orangeThroneSystem.HasUnhandledEndedEvent())
            {
                UIOrangeThronePreround.ShowOrangeThroneDialog(UIOrangeThronePreround.OrangeThronePreroundMode.EventEnd);
            }
        }
    }

    /// <summary>
    /// Spawns Max under m_MaxRoot at the root's local origin. CameraCanMove stays false until this
    /// runs.
    /// </summary>
    private void SetupMax()
    {
        GameObject go = Instantiate(m_MaxPrefab);
        go.transform.SetParent(m_MaxRoot);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        m_InstantiatedMax = go.GetComponent<Relationship>();
    }

    /// <summary>
    /// Plays the waiting-reward loop while the zone's first chest is in its jiggle state, and stops
    /// it otherwise. Zones without a loaded prefab or a chest leave the sound unchanged.
    /// </summary>
    private void SetupRoadsideRewardAudio(int zoneIndex)
    {
        if(m_ZoneData[zoneIndex].LoadedPrefab != null)
        {
            UIMapReward chest = m_ZoneData[zoneIndex].LoadedPrefab.GetComponentInChildren<UIMapReward>();
            if(chest != null)
            {
                if(chest.m_ChestState == UIMapReward.eStates.jiggle)
                {
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_map_reward_waiting", SFXFlags.None);
                }
                else
                {
                    SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopSFX("sfx_map_reward_waiting", 0f);
                }
            }
        }
    }

    /// <summary>
    /// Called once the camera stops. When Max's centre is outside the allowed viewport band he
    /// walks to the camera x, clamped to the current zone's first and last node when those are
    /// known. Otherwise any pending walk is cancelled.
    /// </summary>
    private void RepositionMax()
    {
        if (IsMaxInBounds(m_InstantiatedMax.VisibleCenter) == false)
        {
            if (m_ZoneData.Length > 0 && m_ZoneData[m_CurrentZoneIndex] != null && m_ZoneData[m_CurrentZoneIndex].Zone != null && m_ZoneData[m_CurrentZoneIndex].Zone.orderedTrans != null)
            {
                List<Vector3> nodePositions = m_ZoneData[m_CurrentZoneIndex].Zone.orderedTrans;
                if (nodePositions.Count > 0)
                {

                    float maxX = nodePositions[nodePositions.Count - 1].x;
                    float minX = nodePositions[0].x;

                    m_InstantiatedMax.WalkToXPosition(m_MapCamera.transform.position.x, minX, maxX);
                    return;
                }
            }

            m_InstantiatedMax.WalkToXPosition(m_MapCamera.transform.position.x);
        }
        else
        {
            m_InstantiatedMax.CancelAnyPendingWalk();
        }
    }

    /// <summary>
    /// Starts from the current zone. The minimum is the first node x in zone 0 and the zone's
    /// MinXExtent otherwise. The maximum is MaxXExtent when a later zone is unlocked and the last
    /// node otherwise. The limits then extend across contiguous loaded zones on each side, stopping
    /// at the first zone that is not loaded.
    /// </summary>
    public void UpdateCamLimits()
    {
        // Account for normally visible zone.
        if (m_ZoneData[m_CurrentZoneIndex].Zone != null && m_ZoneData[m_CurrentZoneIndex].Zone.orderedTrans != null)
        {
            List<Vector3> normalBounds = m_ZoneData[m_CurrentZoneIndex].Zone.orderedTrans;
            if (m_CurrentZoneIndex > 0)
            {
                m_MinCameraX = m_ZoneData[m_CurrentZoneIndex].MinXExtent;
            }
            else
            {
                m_MinCameraX = normalBounds[0].x;
            }

            if (m_CurrentZoneIndex < m_HighestUnlockedZone)
            {
                m_MaxCameraX = m_ZoneData[m_CurrentZoneIndex].MaxXExtent;
            }
            else
            {
                m_MaxCameraX = normalBounds[normalBounds.Count - 1].x;
            }
        }

        // Account for previous zones
        for (int i = m_CurrentZoneIndex - 1; i >= 0; --i)
        {
            if (m_ZoneData[i] != null && m_ZoneData[i].Zone != null && m_ZoneData[i].Zone.orderedTrans != null)
            {
                if (i > 0)
                {
                    m_MinCameraX = m_ZoneData[i].MinXExtent;
                }
                else
                {
                    m_MinCameraX = m_ZoneData[i].Zone.orderedTrans[0].x;
                }
            }
            else
            {
                break;
            }
        }

        // Account for subsquent zones
        for (int i = m_CurrentZoneIndex + 1; i < m_ZoneData.Length; ++i)
        {
            if (m_ZoneData[i] != null && m_ZoneData[i].Zone != null && m_ZoneData[i].Zone.orderedTrans != null)
            {
                if (i < m_HighestUnlockedZone)
                {
                    m_MaxCameraX = m_ZoneData[i].MaxXExtent;
                }
                else
                {
                    m_MaxCameraX = m_ZoneData[i].Zone.orderedTrans[m_ZoneData[i].Zone.orderedTrans.Count - 1].x;
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Callback given to the screen wipe. It releases BeginZoneTransition once the wipe covers the
    /// screen.
    /// </summary>
    private void WipeReadyToLoad()
    {
        m_WaitingForScreenWipe = false;
    }

    /// <summary>
    /// Downloads the target zone, and gives up if it is still unloaded or downloading. It covers
    /// the switch with a wipe only when the zone is not yet loaded, unloads zones more than one
    /// step away, waits for loading, preloads neighbours, and finally makes the target current with
    /// fresh camera limits.
    /// </summary>
    public IEnumerator BeginZoneTransition(int newZone, bool recenterCamera = false)
    {
        yield return StartCoroutine(DownloadZone(newZone));
        if (m_RoomTransitionInProgress == false && newZone >= 0 && newZone < m_ZoneData.Length)
        {
            if (m_ZoneData[newZone].State == LoadingState.Unloaded || m_ZoneData[newZone].State == LoadingState.Downloading)
            {
                yield break;
            }

            m_RoomTransitionInProgress = true;
            bool showScreenWipe = (m_ZoneData[newZone].State != LoadingState.Loaded);
            if (showScreenWipe)
            {
                m_WaitingForScreenWipe = true;
                ZEventSystem.Raise(new DisplayScreenWipe(WipeReadyToLoad, false));

                while (m_WaitingForScreenWipe)
                {
                    yield return null;
                }
            }

            // The map character in the zone being left is removed before any unloading.
            MapCharacter mc = m_ZoneData[m_CurrentZoneIndex].LoadedPrefab.GetComponentInChildren<MapCharacter>();
            if(mc != null)
            {
                mc.DestroyCharacter();
            }

            // Only zones newZone-1 to newZone+1 stay loaded. Moving to zone 3 of 6 unloads zones
            // 0, 1 and 5.
            for (int i = 0; i < newZone - 1; ++i)
            {
                UnloadZone(i);
            }

            for (int i = newZone + 2; i < m_ZoneData.Length; ++i)
            {
                UnloadZone(i);
            }

            while (m_ZoneData[newZone].State == LoadingState.Loading)
            {
                yield return null;
            }

            if (showScreenWipe)
            {
                ZEventSystem.Raise(new DismissScreenWipe());
            }

            if (newZone > 0 && m_ZoneData[newZone - 1].State == LoadingState.Unloaded)
            {
                StartCoroutine(m_ZoneData[newZone - 1].StartAsyncLoad(DownloadFlags.None, true));
            }

            // The next zone is preloaded only when it is unlocked.
            if (newZone < m_HighestUnlockedZone && m_ZoneData[newZone + 1].State == LoadingState.Unloaded)
            {
                StartCoroutine(m_ZoneData[newZone + 1].StartAsyncLoad(DownloadFlags.None, true));
            }

            m_CurrentZoneIndex = newZone;
            SetupRoadsideRewardAudio(newZone);
            UpdateCamLimits();
            if (recenterCamera && m_ZoneData[newZone].Zone != null)
            {
                // Recentring on the first node is used for event-driven transitions. Edge-crossing
                // transitions keep the camera where it is.
                CenterCameraOnPosition(m_ZoneData[newZone].Zone.orderedTrans[0]);
            }
            m_RoomTransitionInProgress = false;
        }
    }

    /// <summary>
    /// The portrait is parented under a node, so it is destroyed together with the zone that holds
    /// the progress level.
    /// </summary>
    private void UnloadZone(int index)
    {
        MapZoneRuntimeData ourZone = FindZoneOfLevelIndex(m_ProgressLevelIndex);
        if (ourZone != null && ourZone.SetIndex == index && m_InstantiatedPortrait != null)
        {
            ZDestroy.Destroy(m_InstantiatedPortrait);
            m_InstantiatedPortrait = null;
        }
        m_ZoneData[index].Unload();
    }

    private void SnapToMapNode(int nodeIndex)
    {
        MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(nodeIndex);
        if (zoneData != null && zoneData.Zone != null)
        {
            CenterCameraOnPosition(zoneData.Zone.GetNodePosition(nodeIndex));
        }
    }

    private void SnapToViralGate()
    {
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        ChapterRuntime gateChapter = playerProgress.GetCurrentActiveViralGateChapter();
        if (gateChapter != null)
        {
            MapZoneRuntimeData zoneData = FindZoneOfLevelIndex(gateChapter.LastLevelIndex);
            if (zoneData != null && zoneData.Zone != null)
            {
                // The gate node follows the chapter's last level, at LastLevelIndex + 1.
                CenterCameraOnPosition(zoneData.Zone.GetNodePosition(gateChapter.LastLevelIndex + 1));
            }
        }
    }

    /// <summary>
    /// Moves only the camera x. Max is reset after each jump, and any slide or lock state is left
    /// unchanged.
    /// </summary>
    private void CenterCameraOnPosition(Vector3 destination)
    {
        float x = destination.x;
        m_MapCamera.transform.position = new Vector3(x, m_MapCamera.transform.position.y, m_MapCamera.transform.position.z);
        if (m_InstantiatedMax != null)
        {
            m_InstantiatedMax.Reset();
        }
    }

    /// <summary>
    /// Maps a level to its chapter and returns the zone with that chapter index. It returns null
    /// when the level is unknown or no zone matches.
    /// </summary>
    private MapZoneRuntimeData FindZoneOfLevelIndex(int levelIndex)
    {
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        LevelRuntime nextLevelRuntime = playerProgress.GetLevelFromOverallIndex(levelIndex, true);
        if (nextLevelRuntime != null)
        {
            int chapterIndex = nextLevelRuntime.ContainingChapter.ChapterIndex;
            for (int i = 0; i < m_ZoneData.Length; ++i)
            {
                if (m_ZoneData[i].SetIndex == chapterIndex)
                {
                    return m_ZoneData[i];
                }
            }
        }
        return null;
    }

    private void startSync(bool bSync, bool bSyncGameData)
    {
        if (bSync)
        {
            // Low-memory devices sync by switching to the sync game state and coming back to the
            // map. Other devices sync in place and get the endSync callback.
            if (zApplication.isLowMemoryDevice)
            {
                Sync.SyncGameData = bSyncGameData;
                ZEventSystem.Raise(new GameRequestStateEvent(eStates.Sync, eStates.map));
            }
            else
            {
                StartCoroutine(Sync.SyncCoroutine(endSync, bSyncGameData));
            }
        }
    }

    private void endSync(bool bSuccess)
    {
        StaticLogEmitter.Info(LogGroups.Game, "SagaMap", "endSync", "Map endsync: {0}", bSuccess.ToString());
        if (bSuccess)
        {
            LevelRuntime unlockedLevel = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetFurthestUnlockedLevel();
            int maxLevel = unlockedLevel.OverallLevelIndex;
            // The map reloads only when the sync moved the furthest unlocked level past the one
            // this map was built for.
            if (maxLevel > m_ProgressLevelIndex)
            {
                StartCoroutine(MapReload());
            }
        }
    }

    private IEnumerator MapReload()
    {
        // The guard makes repeated successful syncs trigger a single reload. It waits for modals
        // to close and then requests the map state again.
        if (!m_MapIsReloading)
        {
            m_MapIsReloading = true;
            yield return new WaitForSeconds(kCameraVelocityEpsilon);
            yield return StartCoroutine(WaitForModal(0.0f));
            ZEventSystem.Raise(new GameRequestStateEvent(eStates.map, eStates.map));
        }
    }

    private IEnumerator WaitForModal(float fExtraTime)
    {
        yield return null;

        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        // The outer loop repeats the extra wait until no modal reopens during it. The reload
        // therefore happens only after the modals are gone.
        while (uiGlobal.isModalDialogActive())
        {
            while (uiGlobal.isModalDialogActive())
            {
                yield return null;
            }

            yield return new WaitForSeconds(fExtraTime);
        }
    }

    private void CheckCurrentZoneBounds()
    {
        if (m_CurrentZoneIndex >= m_ZoneData.Length)
        {
            m_CurrentZoneIndex = m_ZoneData.Length - 1;
        }
        if (m_CurrentZoneIndex < 0)
        {
            m_CurrentZoneIndex = 0;
        }
    }

    private void OnCameraStoppedMoving()
    {
        // Acts only while a movement is flagged, so repeated stop checks in one coast reposition
        // Max once. It also ends any requested slide.
        if (m_CameraIsMoving)
        {
            RepositionMax();
            m_CameraIsMoving = false;
            m_CameraPositionRequested = false;
        }
    }

    public bool GetIsCameraMoving()
    {
        return m_CameraIsMoving;
    }
}

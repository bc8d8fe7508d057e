/*
 * Runs the game's top-level state machine. State requests arrive as events and are queued, and a
 * coroutine started in Initialize takes them one at a time. For each request it runs the wipe,
 * ending-event, unload and loading-screen steps, then instantiates the prefab named "pfr_" plus
 * the new state's name. The class also holds the selected level and chapter, and it reloads common
 * level-set resources whenever the chapter changes. Once every subsystem reports ready and the
 * first config load arrives, it reinitializes player progress, selects the furthest unlocked level
 * and loads the powerup inventory. Completed coin purchases are routed to lives, time-lock, gate
 * and powerup handling, and test simulation modes can override which state follows a puzzle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using leash.core.subsystems;
using leash.core.logging;
using leash.core.shutdown;
using leash.core.config;
using leash.game.progress;
using leash.game.resourcemanager;
using leash.game.events;
using leash.game.systems;
using leash.game.ai;
using leash.game.loadingscreen;
using leash.game.analytics;
using leash.game.usermanager;
using leash.game.state;
using leash.game.ui;
namespace leash.game
{
    public class GameManager : ISubsystem, IGameManager
    {
        /// <summary>
        /// Every value assigned through the gameState setter is appended here and nothing removes
        /// entries; GetStateHistoryString shows only the tail.
        /// </summary>
        private readonly List<eStates> m_StateHistory = new List<eStates>();
        /// <summary>
        /// Holds the listeners registered in Initialize so Shutdown can remove them all in one
        /// call.
        /// </summary>
        private readonly ZEventBank m_EventBank = new ZEventBank();
        /// <summary>
        /// Stores the chapter index plus one of the level set last loaded; starting at 0 guarantees
        /// the first selection, even in chapter index 0 (which gives 1), triggers a load.
        /// </summary>
        private int loadedLevelSet = 0;
        private readonly PowerupInventoryEvent m_PowerupInventory = new PowerupInventoryEvent();

        /// <summary>
        /// Filled by OnGameRequestStateEvent and drained only by StateQueueProcessor, so requests
        /// are handled strictly in arrival order.
        /// </summary>
        private readonly Queue<StateSet> m_StateSetQueue = new Queue<StateSet>();

        /// <summary>
        /// Points at the prefab asset of the current state; the processor unloads it before loading
        /// the next state's prefab.
        /// </summary>
        private WeakAssetReference m_LoadedState = null;

        private eStates m_State = eStates.none;

        private Camera m_MainCamera = null;

        /// <summary>
        /// Pose captured right after the camera prefab is instantiated; ResetMainCam restores it.
        /// </summary>
        private Vector3 vMainCamPos;
        private Quaternion qMainCamRot;

        /// <summary>
        /// StageSet component of the current state's instantiated prefab; the processor destroys
        /// its game object and then relies on Unity's destroyed-object null comparison to wait for
        /// it to go away.
        /// </summary>
        private StageSet stageSet = null;

        /// <summary>
        /// Stays "Boot" until the first state change, after which GameLog rewrites it on every
        /// transition.
        /// </summary>
        private string currentLocation;
        public Type[] GetDependencies()
        {
            // Lists the subsystem interfaces this manager reads from the shared GameSystems
            // container.
            return new Type[] { typeof(ICoroutineManager), typeof(IResourceManager), typeof(IUIGlobal), typeof(IUserManager), typeof(IShutdownHook), typeof(IAnalytics), typeof(IPlayerProgress), typeof(IPlayerLives) };
        }


        public IEnumerator Initialize(SubsystemContainer container)
        {
            // Set before any state exists so the location string is never empty.
            currentLocation = "Boot";

            // Only the two portrait orientations are allowed to auto-rotate; both landscape
            // orientations are disabled.
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;

            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;

            // Every listener goes through the event bank, so Shutdown's RemoveAll detaches all of
            // them together.
            m_EventBank.Add(
                ZEventBank.Listener<GameRequestStateEvent>(OnGameRequestStateEvent),
                ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent),
                ZEventBank.Listener<CoinPurchaseCompletedEvent>(OnTransactionComplete),
                ZEventBank.Listener<GameStateEvent>(OnGameStateEvent),
                ZEventBank.Listener<GameStartup.SubsystemInitComplete>(HandleAllSubsystemsInitialized)
            );

            // Forcing Portrait first and then AutoRotation starts the screen upright and
            // afterwards lets it rotate between the two enabled portrait orientations.
            Screen.orientation = ScreenOrientation.Portrait;
            Screen.orientation = ScreenOrientation.AutoRotation;

            TransitioningToState = eStates.none;

            // This coroutine runs for the rest of the session; it polls until player progress
            // exists and then services the state queue indefinitely.
            SubsystemContainerSingleton<GameSystems>.Get<ICoroutineManager>().StartCoroutine(StateQueueProcessor());

            // The camera comes from a prefab, so the Camera is looked up in its children; the
            // assert reports the case where none is found.
            GameObject mainCameraPrefb = AIUtils.LoadRes<GameObject>("Main Camera", true);
            GameObject cameraObject = UnityEngine.Object.Instantiate(mainCameraPrefb) as GameObject;
            m_MainCamera = cameraObject.GetComponentInChildren<Camera>();
            Log.Assert(m_MainCamera != null, "Initialize", "Can't find a camera on the Main Camera prefab!");
            vMainCamPos = m_MainCamera.transform.position;
            qMainCamRot = m_MainCamera.transform.rotation;

            // Registers this instance with the UI subsystem during initialization.
            SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().SetGameManager(this);

	        //Check if user has Notifications enabled in Settings.  If yes, register with Push Notifications server
            if (ZUserKeys.GetBool("EnableNotifications", false))
            {
                // Registration only happens when the stored user setting is true; its default when
                // absent is false.
                ZPushNotifications.Register();
            }
            // Reports success to the subsystem startup through the enumerator's yielded value.
            yield return InitializeResult.Success;
            yield break;
        }
        
        public void Shutdown()
        {
            m_EventBank.RemoveAll();
        }

        public void Next()
        {
            // Requests the current stage's configured next state, with map as the fallback if that
            // state's prefab cannot be loaded.
            ZEventSystem.Raise(new GameRequestStateEvent(stageSet.m_NextState, eStates.map));
        }

        public eStates prevState { get; private set; }
        /// <summary>
        /// The setter's order matters: prevState is saved before overwriting, history and GameLog
        /// read the new m_State, and the GameStateEvent is raised last so listeners see a fully
        /// updated manager.
        /// </summary>
        public eStates gameState
        {
            get { return m_State; }
            private set
            {
                prevState = m_State;
                m_State = value;
                m_StateHistory.Add(value);    
                GameLog();                
                ZEventSystem.Raise(new GameStateEvent(m_State));
            }
        }

        /// <summary>
        /// Is none while the processor is idle and holds the dequeued target state while a
        /// transition is in progress.
        /// </summary>
        public eStates TransitioningToState { get; private set; }

        public void ResetMainCam()
        {
            // Cameras named Camera_portrait, Camera_landscape or Camera_canvas keep their current
            // pose; any other camera snaps back to the recorded start pose.
            if (m_MainCamera.name != "Camera_portrait" && m_MainCamera.name != "Camera_landscape" && m_MainCamera.name != "Camera_canvas")
            {
                Transform tx = m_MainCamera.transform;
                tx.position = vMainCamPos;
                tx.rotation = qMainCamRot;
            }
        }

        /// <summary>
        /// Shows the overall level index as one-based, e.g. index 0 with asset "L1" in a zone gives
        /// "1:L1, Resources: " followed by the zone type.
        /// </summary>
        public string selectedLevelAndName { get { return string.Format("{0}:{1}, Resources: {2}", (SelectedLevelRuntime.OverallLevelIndex + 1), SelectedLevelRuntime.Tuning.LevelReference.AssetName, SelectedChapterRuntime.Tuning.ZoneType); } }
        public LevelRuntime SelectedLevelRuntime { get; private set; }
        public ChapterRuntime SelectedChapterRuntime { get; private set; }

        public int selectedLevelIndex
        {
            get
            {
                // Falls back to 0 when nothing is selected yet.
                return SelectedLevelRuntime == null ? 0 : SelectedLevelRuntime.OverallLevelIndex;
            }
        }

        public bool selectedLevelIsCurrent
        {
            get
            {
                // A challenge level always counts as current; otherwise the level is current only
                // if it lies beyond the last completed one, e.g. last completed 9 with selected 10
                // gives true and selected 9 gives false. Without a progress subsystem the result
                // is false.
                return (SelectedLevelRuntime.IsChallengeLevel || (SubsystemContainerSingleton<GameSystems>.HasSubsystem<IPlayerProgress>() ? selectedLevelIndex > SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetLastCompletedLevelIndex() : false));
            }
        }


        /// <summary>
        /// Common level-set resources are rebuilt only when the chapter changes, e.g. chapter index
        /// 2 gives set 3 and nothing reloads if set 3 is already loaded. A level without a
        /// containing chapter updates only the selected level.
        /// </summary>
        public void SetSelected(LevelRuntime level)
        {
            SelectedLevelRuntime = level;
            if (level.ContainingChapter != null)
            {
                SelectedChapterRuntime = level.ContainingChapter;

                int newLevelSet = SelectedChapterRuntime.ChapterIndex + 1;
                if (newLevelSet != loadedLevelSet)
                {
                    // The resources are loaded and then built before loadedLevelSet is updated and
                    // listeners are told.
                    this.levelSetPrefabs = CommonLevelSetRes.Load;
                    this.levelSetPrefabs.Build();
                    loadedLevelSet = newLevelSet;

                    // For anyone who wants to know that when the common resources changed ...
                    ZEventSystem.Raise(new LoadedLevelSetChanged());

                    // Frees assets that nothing references any more once the new common set has
                    // replaced the old one.
                    Resources.UnloadUnusedAssets();
                }
            }
        }

        /// <summary>
        /// Returns at most nLimit entries with a leading "..., " when older ones were cut, e.g. 15
        /// entries with limit 12 start at index 3. An empty history returns an empty string.
        /// </summary>
        public string GetStateHistoryString(int nLimit = 12)
        {
            StringBuilder sb = new StringBuilder();
            if (m_StateHistory != null)
            {
                int i = Mathf.Max(0, m_StateHistory.Count - nLimit);
                if (i > 0)
                {
                    sb.Append("..., ");
                }
                while (i < m_StateHistory.Count)
                {
                    sb.Append(m_StateHistory[i++].ToString());
                    sb.Append(", ");
                }
                // The trailing separator is trimmed only when something was appended, which guards
                // the empty-history case.
                if (sb.Length >= 2)
                {
                    sb.Length -= 2; // del last two chars in string that are ","+" "
                }
            }
            return sb.ToString();
        }

        public CommonLevelSetRes levelSetPrefabs { get; private set; }
        public eQuality qualityLevel { get; private set; }

        public PowerupInventoryEvent powerupInventory { get { return m_PowerupInventory; } }

        private readonly static LogEmitter s_Log = new LogEmitter(LogGroups.Game, "GameManager");
        private LogEmitter Log { get { return s_Log; } }
        
        /// <summary>
        /// Starts from map, switches to the orange-throne map for that event's levels while the
        /// event is active or has uncollected rewards, and lets the low-memory auto-sync check
        /// override both. Any active simulation mode then gets the final say.
        /// </summary>
        public eStates CalcPostPuzzleState()
        {
            eStates ret = eStates.map;

            // The selected level is read through the container's IGameManager rather than directly
            // from this instance.
            IGameManager gameMgr = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
            IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
            LevelRuntime selectedRuntime = gameMgr.SelectedLevelRuntime;

            if (selectedRuntime.IsOrangeThroneEventLevel)
            {
                if (orangeThroneSystem.IsActive() || orangeThroneSystem.HasUncollectedRewards())
                {
                    ret = eStates.OrangeThroneMap;
                }
            }

            if (zApplication.isLowMemoryDevice && zFriendFlixUser.shouldAutoSync(false))
            {
                ret = eStates.Sync;
            }

            switch (TestSetup.SimSetup.m_SimulationType)
            {
                case TestSetup.SimulationType.OneShot:
                    // OneShot clears itself, so only the first post-puzzle decision is affected.
                    TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.None;
                    return ret;
                case TestSetup.SimulationType.Continuous:
                    // Continuous always returns puzzle; when the next index is not positive, the
                    // currently selected level is simply replayed.
                    int iLevelIndex = TestSetup.SimSetup.GetNextSimLevel();
                    if (iLevelIndex > 0)
                    {
                        SetNewLevelForSimulation(iLevelIndex);
                    }
                    return eStates.puzzle;
                case TestSetup.SimulationType.CheckinTest:
                    // A result of -1 means no further check-in level, so the normal post-puzzle
                    // state is used; SetNewLevelForCheckinTest also maps an index of 0 to -1.
                    int checkinLevelIndex = SetNewLevelForCheckinTest();
                    if (checkinLevelIndex != -1)
                    {
                        return eStates.puzzle;
                    }
                    else
                    {
                        return ret;
                    }
                case TestSetup.SimulationType.Playlist:
                    AIPlaylist playlist = TestSetup.SimSetup.CurrentPlaylist as AIPlaylist;
                    // The playlist is advanced before IsFinished is checked, so the entry just
                    // played is left before the next is read. Its level and AI are then set up for
                    // another puzzle.
                    playlist.Next();
                    if (playlist.IsFinished)
                    {
                        TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.None;
                        return ret;
                    }
                    else
                    {
                        int levelNum = playlist.GetLevelIndex();
                        SetNewLevelForSimulation(levelNum);

                        string aiName = playlist.GetAIName();
                        TestSetup.SimSetup.LoadAI(aiName);

                        return eStates.puzzle;
                    }

            }
            return ret;
        }

        public T QualitySelector<T>(T normal, T low)
        {
            // Returns the low variant for eQuality.low and for any value that compares below it;
            // every other level gets normal.
            return (qualityLevel <= eQuality.low ? low : normal);
        }

        /// <summary>
        /// The argument is ignored. The restart is only recorded on the shutdown hook, and
        /// OnGameStateEvent acts on it the next time the map state is entered.
        /// </summary>
        public void RequestReset(int value)
        {
            var shutdownHook = SubsystemContainerSingleton<GameSystems>.Get<IShutdownHook>();
            shutdownHook.RequestRestart("Cheat Press");
        }

        public void OnGameReset(int newValue)
        {
            // Queues the restart transition with map as its fallback.
            ZEventSystem.Raise(new GameRequestStateEvent(eStates.restarttransition, eStates.map));
        }

        void HandleAllSubsystemsInitialized(GameStartup.SubsystemInitComplete e)
        {
            // Config handling is deferred until every subsystem has reported initialization.
            SubsystemContainerSingleton<GameSystems>.Get<IGameConfigManager>().OnConfigLoaded(HandleConfigLoaded);
        }

        void OnTileSetChanged(int newValue)
        {
            // The property is updated before the event is raised, so listeners that read
            // CurrentTileSet see the new value.
            CurrentTileSet = newValue;
            ZEventSystem.Raise(new TileSetChangedEvent(newValue));
        }

        void OnTimeScaleChangedViaDebug(float newValue)
        {
            Time.timeScale = newValue;
        }

        public int CurrentTileSet { get; private set; }
        
        private bool m_PLGBuilt;
        
        private bool m_NeedToInitLevelsFromUserProgress = false;
        private bool m_NeedToLoadRemoteConfig = false;
        private bool m_NeedToUpdatePowerups = false;

        private bool m_InitialConfigLoaded = false;
        void HandleConfigLoaded()
        {
            // The config callback can arrive more than once; the flag lets only the first call run
            // the one-time setup.
            if (!m_InitialConfigLoaded)
            {
                m_InitialConfigLoaded = true;
                // Only initialize once.
                HandleInitialConfigLoaded();
            }
        }

        void HandleInitialConfigLoaded()
        {
            PerformanceLog.Sample("GameManager.HandleInitialConfigLoaded begin");

            IGameConfigManager config = SubsystemContainerSingleton<GameSystems>.Get<IGameConfigManager>();
            // Uses a target frame rate of 60 when the config has no TargetFrameRate value.
            Application.targetFrameRate = config.GetValue<int>("TargetFrameRate", 60);

            IPlayerProgress progress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            // Progress is reinitialized before the furthest unlocked level is read from it.
            progress.Reinitialize();

            ZEventSystem.SetCheckPoint();

            LevelRuntime levelRuntime = progress.GetFurthestUnlockedLevel();
            // Selecting the level here also loads that chapter's common level-set resources.
            SetSelected(levelRuntime);

            // The powerup inventory is loaded from local user data, and an analytics update is
            // then posted for every item.
            m_PowerupInventory.Load(zCurrentUser.instance, UserDataStore.Local);
            m_PowerupInventory.PostAnalyticsUpdateForAll();

            HandleDebugMenu();

            PerformanceLog.Sample("GameManager.HandleInitialConfigLoaded finished");
        }

        void OnGameRequestStateEvent(GameRequestStateEvent e)
        {
            // Only queues the request; StateQueueProcessor performs the transition on a later
            // frame.
            m_StateSetQueue.Enqueue(new StateSet(e.requestState, e.fallback));
        }


        /// <summary>
        /// Each transition waits for the wipe and removes the old stage, then unloads the previous
        /// prefab and sets gameState. After the loading-screen event and puzzle setup complete, it
        /// loads and builds the new prefab or requests the fallback.
        /// </summary>
        IEnumerator StateQueueProcessor()
        {
            // Wait until player progress is available.

            IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            // The container can return null until progress is registered, so the lookup is retried
            // every frame.
            while (playerProgress == null)
            {
                yield return null;
                playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            }

            for (; ; )
            {
                TransitioningToState = eStates.none;
                PerformanceLog.Sample("StateQueueProcessor - Waiting for a state");
                // Wait until a state is requested
                while (m_StateSetQueue.Count == 0)
                {
                    yield return null;
                }

                StateSet stateSet = m_StateSetQueue.Dequeue();
                TransitioningToState = stateSet.state;

                PerformanceLog.Sample(string.Format("StateQueueProcessor - Transition to {0}", stateSet.state.ToString()));

                //beforehand do the overrides for specific loading screens
                bool bNoWipe = false;

                switch (gameState)
                {
                    case eStates.login:
                        bNoWipe = true;
                        break;
                    case eStates.Sync:
                        bNoWipe = true;
                        break;
                }
                switch (stateSet.state)
                {
                    case eStates.title:
                        bNoWipe = true;
                        break;
                    case eStates.puzzle:
                        // Puzzle setup is started early, before the wipe, and awaited further down
                        // before the prefab loads.
                        DynamicDifficultyManager.get.SetupForPuzzle();
                        break;
                }

                PerformanceLog.Sample("StateQueueProcessor - Time to StartWipeWait");
                var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
                if (!bNoWipe)
                {
                    // Blocks this coroutine until the UI wipe coroutine has finished.
                    yield return SubsystemContainerSingleton<GameSystems>.Get<ICoroutineManager>().StartCoroutine(uiGlobal.StartWipeWait());
                }

                PerformanceLog.Sample("StateQueueProcessor - Time to done waiting for wipe");

                // Tell everyone listening the current state has ended
                ZEventSystem.Raise(new GameStateEndingEvent(gameState));

                if (stageSet != null)
                {
                    ZDestroy.Destroy(stageSet.gameObject, 0f, ZDestroy.Flags.Default);
                }

                if (!bNoWipe)
                {
                    // wait until stageset is destroyed
                    while (stageSet != null)
                    {
                        yield return null;
                    }

                    // allow gameobjects that watch the state ending to destroy themselves
                    yield return null;
                }

                if (m_LoadedState != null && m_LoadedState.LoadedObject != null)
                {
                    m_LoadedState.UnloadAsset();
                }

                // The old state is captured before assignment so the title check at the end still
                // knows where the transition came from.
                eStates wasGameState = gameState;
                // Assigning through the setter records history, updates the location string and
                // raises GameStateEvent.
                gameState = stateSet.state;
                PerformanceLog.Sample("StateQueueProcessor.Unload finished");

                if (!bNoWipe)
                {
                    yield return null;

                    // Let systems which depend on the unloading to know that we are ready
                    var gle = new GameLoadingScreenEvent(99f);
                    ZEventSystem.Raise(gle);

                    while (gle.processing)
                    {
                        yield return null;
                    }
                }

                // Make sure that puzzle setup is completed before puzzle
                if (stateSet.state == eStates.puzzle)
                {
                    // The puzzle prefab is not loaded until the setup started earlier reports
                    // completion.
                    while (!DynamicDifficultyManager.get.IsSetupForPuzzleCompleted)
                    {
                        yield return null;
                    }
                }
                PerformanceLog.Sample("StateQueueProcessor - GameLoadingScreenEvent finished");

                ZEventSystem.Cull(true);

                // Load prefab for state
                string sResource = "pfr_" + gameState.ToString();
                PerformanceLog.Sample(string.Format("StateQueueProcessor - Load resource {0}", sResource));
                m_LoadedState = new WeakAssetReference(SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>().GetGUIDForAsset(sResource, null), sResource);
                // Quality is re-evaluated on every transition using the cheaper, non-expensive
                // setting change.
                SetQuality(eQuality.auto, false);
                
                // Build new state stage                
                GameObject pfStage = m_LoadedState.LoadAsset<GameObject>();
                // A missing prefab requests the fallback state, passing none as its own fallback
                // so a second failure cannot chain further.
                if (pfStage == null)
                {
                    Log.Warning("StateQueueProcessor", "Game state resource not found");
                    Log.Assert(stateSet.fallback != eStates.none, "StateQueueProcessor", "Game state change failed");
                    ZEventSystem.Raise(new GameRequestStateEvent(stateSet.fallback, eStates.none));
                }
                else
                {
                    PerformanceLog.Sample("StateQueueProcessor - Prefabber.Build of " + sResource);
                    GameObject go = Prefabber.Build(pfStage);
                    stageSet = go.GetComponent<StageSet>();

                    yield return null;
                    // Clear out all previous state requests that target the new state at the head of the queue
                    // Don't want queued state request coming after the state has already been transitioned to.
                    while (m_StateSetQueue.Count > 0 && m_StateSetQueue.Peek().state == gameState)
                    {
                        m_StateSetQueue.Dequeue();
                    }
                }

                // Logs the load-funnel completion only on the transition that leaves the title
                // state.
                if (wasGameState == eStates.title)
                {
                    AnalyticsService.LogEvent_GameLoadFunnel(Time.realtimeSinceStartup, "Play Complete");
                }
            }
        }

        void GameLog()
        {
            StringBuilder sb = new StringBuilder(m_State.ToString());
            switch (m_State)
            {
                case eStates.puzzle:
                    // Puzzle entries get a three-digit one-based level number, e.g. index 4 gives
                    // "puzzle005"; a challenge level with chapter index 2 becomes "puzzle005Q3".
                    sb.Append((selectedLevelIndex + 1).ToString("D3"));

                    if (SelectedLevelRuntime.IsChallengeLevel)
                    {
                        sb.Append("Q" + (1 + SelectedLevelRuntime.ChapterLevelIndex));
                    }
                    break;
            }
            currentLocation = sb.ToString();
            // The location string is published as a log event on every state change.
            ZEventSystem.Raise(new HockeyAppLogEvent(currentLocation));
        }

        private void SetQuality(eQuality qualityOverride = eQuality.auto, bool bExpensive = true)
        {
            eQuality q = qualityOverride;
            // Auto resolves to normal unless the device is both low-memory and low-res. With the
            // default AndroidLowMemory of 900 the threshold is 450, so 400 MB gives verylow and
            // 700 MB gives low.
            if (q == eQuality.auto)
            {
                q = eQuality.normal;
                if (zApplication.isLowMemoryDevice && zApplication.isLowResDevice)
                {
                    int memorySize = SystemInfo.systemMemorySize;
                    int androidMemory = Config.getValue<int>("AndroidLowMemory", 900);
                    int verylowMem = androidMemory / 2;
                    if (memorySize <= verylowMem)
                    {
                        q = eQuality.verylow;
                    }
                    else
                    {
                        q = eQuality.low;
                    }
                }
            }
            qualityLevel = q;

            // low and verylow map to quality indices 1 and 2, and every other value maps to 0.
            switch (qualityLevel)
            {
                case eQuality.low:
                    QualitySettings.SetQualityLevel(1, bExpensive);
                    break;
                case eQuality.verylow:
                    QualitySettings.SetQualityLevel(2, bExpensive);
                    break;
                default:
                    QualitySettings.SetQualityLevel(0, bExpensive);
                    break;
            }
        }

        private int SetNewLevelForCheckinTest()
        {
            // A result of 0 is rejected as invalid and -1 passes through unchanged; any other
            // value selects that one-based level.
            int levelIndex = Singleton<CheckInTestManager>.Instance.GetNextCheckinTestLevel();
            if (levelIndex == 0)
            {
                Log.Error("SetNewLevelForCheckinTest", "Invalid level in checkin test.  Levels must start at 1.");
                return -1;
            }
            if (levelIndex != -1)
            {
                SetNewLevelForSimulation(levelIndex);
            }
            return levelIndex;
        }

        private void SetNewLevelForSimulation(int levelIndex)
        {
            //since this is levelIndex, 0 is not an option
            if (levelIndex > 0)
            {
                IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
                playerProgress.SimulateLevelProgressUpToIndex(levelIndex - 1);
                LevelRuntime levelRuntime = playerProgress.GetLevelFromOverallIndex(levelIndex - 1, true);
                SetSelected(levelRuntime);
            }
        }


        private void OnApplicationPauseEvent(ApplicationPauseEvent e)
        {
            // Tracking data is cleared only when the application pauses, not when it resumes.
            if (e.pause)
            {
                //clear our countdown struct on game pause
                SetAnimParameterAfterNumPlays.ClearGameTrackingData();
            }
        }

        private void OnTransactionComplete(CoinPurchaseCompletedEvent e)
        {
            // Only successful purchases are processed.
            if (e.Result.m_oPurchaseResult != CoinPurchaseProducts.PurchaseResult.Success)
                return;

            // Any product whose id starts with "progressionmap" completes the active gate, with
            // the detail noting when it happened during a puzzle; a null chapter makes this a
            // no-op.
            if (e.ProductId.StartsWith("progressionmap"))
            {
                var detail = "purchased";
                if (gameState == eStates.puzzle) detail += " in puzzle";

                var chapter = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetCurrentActiveViralGateChapter();
                chapter?.CompleteGate(detail);
            }
            else
            {
                var id = e.ProductId;

                switch (id)
                {
                    case "refilllives":
                        {
                            var playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
                            playerLives.BuyLives();
                            break;
                        }

                    case "timelockunlock":
                        {
                            // Stores the earliest representable date (zero ticks) as the last
                            // timed-level completion and saves it locally and to the server before
                            // notifying the UI.
                            zCurrentUser.instance.setDate("LastTimedLevelCompletedDate", new System.DateTime(0), "yyyy-MM-ddTHH:mm:ssK", UserDataStore.LocalAndServer);
                            zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Purchased Time Unlock (Should be Legacy Renrobex)");
                            ZEventSystem.Raise(new UITimelockUnlockPurchasedEvent());
                            break;
                        }
                }
            }

            // This lookup runs for every successful product, including gate purchases, and matches
            // on the powerup's coin product id.
            PowerupInventoryItem oInventoryItem = this.m_PowerupInventory.invList.Find(inv => inv.getPowerup.m_CoinProductID == e.ProductId);
            if (oInventoryItem != null)
            {
                // The total purchase amount in cents is passed along with the purchase.
                oInventoryItem.buy(false, e.Result.m_nTotalPurchaseCents);
                // Outside a puzzle no puzzle instance exists, so the purchase is only recorded in
                // the inventory and saved.
                if (Puzzle.get != null)
                {
                    Puzzle.get.movesEvent.AddPowerupBought(oInventoryItem);
                }
                zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Coin Purchase Transaction Completed");
            }
        }

        void OnGameStateEvent(GameStateEvent e)
        {
            // A restart requested earlier through RequestReset takes effect only when the map
            // state is entered.
            if (e.state == eStates.map)
            {
                var shutdownHook = SubsystemContainerSingleton<GameSystems>.Get<IShutdownHook>();
                if (shutdownHook.RestartRequested)
                {
                    OnGameReset(0);
                }
            }
        }

        void HandleDebugMenu()
        {
        }
    }
}

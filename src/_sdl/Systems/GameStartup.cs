/*
 * Starts the game after checking that the device has storage space to write to. Awake initializes
 * Samite, then writes a 2 MiB probe file under Samite.PersistentDataPath and deletes it, recording
 * success in m_StorageRequirementsMet. Start reads that flag. If the probe passed, Start gathers
 * the ISubsystem components from the configured GameObjects and registers two coroutine result
 * handlers. It then hands the lazy creator definitions and those components to
 * GameSystems.Initialize, whose callback raises SubsystemInitComplete and builds startup prefabs.
 * If the probe failed, a native alert is shown. Each button click re-runs the probe and either
 * restarts Start or shows the alert again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using leash.core.jobs;
using leash.core.logging;
using leash.core.network;
using leash.core.shutdown;
using leash.core.subsystems;
using leash.core.networkFileCaching;
using leash.core.threading;
using leash.game.achievements;
using leash.game.analytics;
using leash.game.assetbundles;
using leash.game.assetbundlesystem;
using leash.game.facebook;
using leash.game.localization;
using leash.game.progress;
using leash.game.resourcemanager;
using leash.game.scores;
using leash.game.starterpack;
using leash.game.sync;
using leash.game.ui;
using leash.game.upsell;
using leash.game.usermanager;
using leash.game.puzzleflow;
using leash.core.localization;
using leash.core.location;
using leash.core.config;
using leash.core.debugmenu;
using leash.core.iap;
using leash.game.powerups;
using Assets.Pets.Scripts;
using leash.core.swrve;
using WelmeRa;
using leash.core.facebook;
using leash.core.time;
using UnityEngine;

namespace leash.game.systems
{
    public class GameStartup : MonoSingleton<GameStartup>
    {

        /// <summary>
        /// Raised through ZEventSystem only after initialization reports Success, so listeners
        /// receive an event whose Result is always Success.
        /// </summary>
        public class SubsystemInitComplete : ZGameEvent
        {
            public SubsystemInitComplete(InitializeResult result)
            {
                Result = result;
            }

            public InitializeResult Result { get; private set; }
        }

        /// <summary>
        /// 2 * 1024 * 1024 = 2,097,152 bytes of zeros; startup continues only if a file this large
        /// can be written.
        /// </summary>
        private const int kTestFileSze = 2 * 1024 * 1024;
        /// <summary>
        /// Joined to Samite.PersistentDataPath by plain string concatenation, so the leading slash
        /// is the only path separator.
        /// </summary>
        private const string kTestFilePath = "/StorageTestFile.file";

        [SerializeField]
        private Prefabber m_StartupPrefabber;
        [SerializeField]
        private BuildIfNotFinal m_BuildIfNotFinal;

        /// <summary>
        /// Objects whose ISubsystem components are passed to GameSystems directly instead of being
        /// created from the definitions; null slots are skipped.
        /// </summary>
        [SerializeField]
        private GameObject[] m_MonobehaviorSubsystems;
        [SerializeField]
        private Camera m_StartupCamera;

        /// <summary>
        /// Result of the latest storage probe; each probe resets it to true before writing, so it
        /// reflects only the most recent attempt.
        /// </summary>
        private bool m_StorageRequirementsMet = true;

        /// <summary>
        /// Private so the instance comes from the MonoSingleton base; the log group and name go to
        /// that base.
        /// </summary>
        private GameStartup()
            : base(LogGroups.Game, "GameStartup")
        {
        }

        /// <summary>
        /// Permanently destroy the start up camera.
        /// </summary>
        public void DestroyStartupCamera()
        {
            // The field is nulled after destroying the camera's whole GameObject, so later calls
            // do nothing.
            if (m_StartupCamera != null)
            {
                Destroy(m_StartupCamera.gameObject);
                m_StartupCamera = null;
            }
        }

	/// <summary>
	/// Unity calls Awake before Start, so the probe result is ready when Start reads the flag.
	/// Samite.Initialize comes first because the probe path uses Samite.PersistentDataPath.
	/// </summary>
	protected override void Awake()
        {
            Samite.Initialize();

            base.Awake();

            TestFileStorageSpace();
        }

        /// <summary>
        /// Any exception from the write, such as a full disk, is logged and clears the flag;
        /// nothing is rethrown.
        /// </summary>
        private void TestFileStorageSpace()
        {
            try
            {
                m_StorageRequirementsMet = true;
                File.WriteAllBytes(Samite.PersistentDataPath + kTestFilePath, new byte[kTestFileSze]);
            }
            catch (Exception e)
            {
                Log.Error("TestFileStorage", "Exception: {0}", e.Message);
                m_StorageRequirementsMet = false;
            }

            // The file is deleted whether or not the write succeeded, because a failed write may
            // leave a partial file behind; the probe only measures space and must not keep it.
            if (File.Exists(Samite.PersistentDataPath + kTestFilePath))
                File.Delete(Samite.PersistentDataPath + kTestFilePath);
        }

        /// <summary>
        /// Entered once by Unity and again from onAlertClicked after the storage probe passes.
        /// </summary>
        private void Start()
        {
            // This runs on every entry into Start, including the re-entry after the alert.
            FileUtils.ExcludeFromBackup(Path.Combine(Application.persistentDataPath, "Nimble.log"));
            if (m_StorageRequirementsMet)
            {
                PerformanceLog.Sample("GameStartup");

                // Find subsystems that need to be manually added to the container.
                List<ISubsystem> monobehaviorSubsystems = new List<ISubsystem>();
                // GetComponents returns every ISubsystem on the object, so one GameObject can
                // contribute several subsystems.
                for (int i = 0; i < m_MonobehaviorSubsystems.Length; i++)
                {
                    GameObject gameObject = m_MonobehaviorSubsystems[i];
                    if (gameObject != null)
                        monobehaviorSubsystems.AddRange(gameObject.GetComponents<ISubsystem>());
                }

                // Both handlers are added before Initialize starts, so they are already in place
                // for the whole of initialization.
                GameSystems.Instance.AddCoroutineResultHandler(new LoadAssetResultHandler());
                GameSystems.Instance.AddCoroutineResultHandler(new WaitForEventResultHandler());


                // OnGameSystemsInitialized is passed as the callback that receives the
                // InitializeResult once initialization finishes.
                GameSystems.Instance.Initialize( MakeCreatorDefinitions(), monobehaviorSubsystems, OnGameSystemsInitialized); 
            }
            else
            {
                // The handler is subscribed before the alert is shown so the first click is not
                // missed; onAlertClicked removes it once storage suffices.
                EtceteraAndroidManager.alertButtonClickedEvent += onAlertClicked;
                ShowOutOfStoragePopup();
              
                Log.Error("Start", "Not enough storage space on device to continue startup.");
            }
        }

        /// <summary>
        /// Strings are looked up by key in LanguageConfig's built-in table, using the language code
        /// reported by RenrobexPlugin; the alert has a single button.
        /// </summary>
        private void ShowOutOfStoragePopup()
        {

            string language = RenrobexPlugin.Instance.GetLanguageCode();
            string title = LanguageConfig.Instance.GetBuiltInString("#OutOfSpace_Title", language);
            string message = LanguageConfig.Instance.GetBuiltInString("#OutOfSpace_Message", language);
            string ok = LanguageConfig.Instance.GetBuiltInString("#Ok", language);
            EtceteraAndroid.showAlert(title, message, ok);
        
        }

        /// <summary>
        /// The clicked button's value is ignored; any click retries. While space is still short,
        /// each click shows the alert again. After space is freed, the next click unsubscribes and
        /// re-enters Start, which then takes the initialization branch.
        /// </summary>
        private void onAlertClicked(string obj)
        {
            TestFileStorageSpace();
            if (m_StorageRequirementsMet)
            {
                EtceteraAndroidManager.alertButtonClickedEvent -= onAlertClicked;
                Start();
            }
            else
            {
                ShowOutOfStoragePopup();
            }
        }

        /// <summary>
        /// Two registration forms are used. Register&lt;I, T&gt; maps an interface to a concrete
        /// type. Register&lt;I&gt;(factory) instead fetches an existing component of the given
        /// concrete type through GameSystems.GetFromMonobehaviorSubsystems.
        /// </summary>
        private SubsystemContainer.CreatorDefinitions MakeCreatorDefinitions()
        {
            SubsystemContainer.CreatorDefinitions definitions = new SubsystemContainer.CreatorDefinitions();

            // Add required lazy creators here:
            definitions.Register<IGAEServiceSubsystem, GAEService>();
            definitions.Register<IPetsLocalization, PetsLocalization>();
            definitions.Register<leash.core.assetbundles.IAssetBundleSystem, AssetBundleSystem>();

            // Lazy creators for monobehaviors.
            definitions.Register<IUIGlobal>(() => Singleton<GameSystems>.Instance.GetFromMonobehaviorSubsystems(typeof(UIGlobal)));
            definitions.Register<IUserManager>(() => Singleton<GameSystems>.Instance.GetFromMonobehaviorSubsystems(typeof(zUserManager)));
            definitions.Register<ISwrve>(() => Singleton<GameSystems>.Instance.GetFromMonobehaviorSubsystems(typeof(ZSwrve)));

            definitions.Register<IAssetBundleDownloader, AssetBundleDownloader>();
            definitions.Register<IResourceManager, ResourceManager>();
            definitions.Register<IAudioManager, AudioManager>();
            definitions.Register<ITimerManager, TimerManager>();
            definitions.Register<IDialogManager, DialogManager>();
            definitions.Register<leash.game.chase.IChaseManager, ChaseManager>();
            definitions.Register<leash.core.shutdown.IShutdownHook, leash.core.shutdown.ShutdownHook>();
            definitions.Register<IGameManager, GameManager>();
            definitions.Register<ICoroutineManager, CoroutineManager>();
            definitions.Register<ICreditUIManager, CreditUIManager>();
            definitions.Register<IPowerupDefinitionManager, PowerupDefinitionManager>();
            definitions.Register<IStarterPackManager, StarterPackManager>();
            definitions.Register<IUpsellManager, UpsellManager>();
            definitions.Register<ILocationManager, LocationManager>();
            definitions.Register<IAuthenticationManager, AuthenticationManager>();
            definitions.Register<IGameConfigManager, GameConfigManager>();
            definitions.Register<IDebugMenuManager, DebugMenuManager>();
            definitions.Register<IPlayerPrefs, PlayerPrefsSubsystem>();
            definitions.Register<IIAPManager, IAPManager>();
            definitions.Register<INimble, NimbleSubsystem>();
            definitions.Register<ISamiteSubsystem, SamiteSubsystem>();
            definitions.Register<IAnalytics, Analytics>();
            definitions.Register<IPuzzleFlowManager, PuzzleToPuzzleFlowManager>();
            definitions.Register<IFacebookManager, FacebookManager>();
            definitions.Register<IAppRequestDataManager, AppRequestDataManager>();
            definitions.Register<IMessageCenterManager, MessageCenterManager>();
            definitions.Register<IScoreManager, ScoreManager>();
            definitions.Register<IGiftManager, GiftManager>();
            definitions.Register<ISyncManager, SyncManager>();
            definitions.Register<IFacebookDebug, FacebookDebug>();
            definitions.Register<IAchievementManager, AchievementManager>();
            definitions.Register<IPlayerProgress, PlayerProgress>();
            definitions.Register<IPlayerLives, PlayerLives>();
            definitions.Register<IPlayerProgressPostDLCInitialization, PlayerProgressPostDLCInitialization>();
            definitions.Register<IOrangeThroneSystem, OrangeThroneSystem>();
            // This entry is keyed by the concrete class itself rather than by an interface.
            definitions.Register<leash.core.facebook.FacebookAutomaticSignin, FacebookAutomaticSignin>();
        
            return definitions;
        }

        /// <summary>
        /// The performance sample is taken for every result. Any result other than Success stops
        /// here, with no event raised and nothing built.
        /// </summary>
        private void OnGameSystemsInitialized(InitializeResult result)
        {
            PerformanceLog.Sample("Subsystems Initialized");

            if (result == InitializeResult.Success)
            {
                // The event is raised before either builder runs, so listeners see it before
                // startup prefabs exist. Both builders are optional serialized references.
                ZEventSystem.Raise(new SubsystemInitComplete(result));

                if (m_StartupPrefabber != null)
                {
                    m_StartupPrefabber.BuildAll();
                }

                if (m_BuildIfNotFinal != null)
                {
                    m_BuildIfNotFinal.Build();
                }
            }
        }
    }

}

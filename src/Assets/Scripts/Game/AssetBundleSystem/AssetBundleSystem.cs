/*
 * Manages downloadable content bundles from startup through asset loading. Initialize loads the
 * built-in manifest from streaming assets, activates the newest manifest found in the cache
 * history, copies built-in Android bundles into the cache, marks which bundles are available, and
 * starts downloads for the startup priorities plus those the player's progress needs. The shared
 * state is m_ActiveDLCVersion, which holds a table from bundle name to ManifestEntry and the
 * dependency manifest used to follow bundle dependencies. Callers raise reference counts with
 * SetLoad, which loads or unloads bundles through DLCCache, then fetch objects with Get or
 * GetAsync. Download events recompute availability and finish loads that were waiting on a file.
 * Most members read m_dlcCache, which stays null until Initialize creates it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using MMT;
using leash.core.assetbundles;
using leash.core.subsystems;
using leash.core.jobs;
using leash.core.logging;
using leash.core.network;
using leash.core.shutdown;
using leash.core.swrve;
using leash.game.progress;
using leash.game.puzzle;
using leash.game.usermanager;
using leash.core.config;

namespace leash.game.assetbundlesystem
{
  public partial class AssetBundleSystem : IAssetBundleSystem, ISubsystem {

    //A manifest is a collection of files that need to be downloaded.  AssetBundleSystem will use the latest manifest
    //that's already been downloaded.  If you add more files you'll only need to download the new manifest,
    //all previous iterations are contained within the latest manifest.  Never delete or alter manifest's once
    //you have released or builtin a manifest, as the OS will try to purge it's cache and the file pattern will be broken.
    //You should be able to increment the number to indicate a newer manifest and AssetBundleSystem should accomodate that.
    private const string kManifestFilename = "manifest";

    //////////////////////////////////////////
    private class DLCVersionInfo {
      /// <summary>
      /// Numeric form of the active manifest's version. DownloadLatestManifest and ManifestCallback
      /// compare against it, so only a strictly higher version can replace the active manifest.
      /// </summary>
      public uint m_ManifestVersion = 0;
      public string m_ReleaseVersion = String.Empty;
      /// <summary>
      /// Keyed by the first comma-separated field of each manifest line, with ManifestEntry values;
      /// it is replaced as a whole when a newer manifest is activated.
      /// </summary>
      public Hashtable m_Manifest = new Hashtable();
      /// <summary>
      /// Filled by LoadDependencyManifest from the platform's entry; every direct-dependency lookup
      /// in this class goes through it.
      /// </summary>
      public AssetBundleManifest BundleDependencyManifest = null;
    }
    /// <summary>
    /// Converts the numeric active version back to its string form for logging and callers.
    /// </summary>
    public string ActiveVersion { get { return ManifestEntry.VersionToVersionString( m_ActiveDLCVersion.m_ManifestVersion ); } }

    private enum DLCVersionUse {
      Download = 0,
      BundleAvailability = 1
    };

    private DLCVersionInfo m_ActiveDLCVersion = new DLCVersionInfo();

    private bool m_isInitialized = false;
    public bool IsInitialized { get { return m_isInitialized; } }
    private DLCCache m_dlcCache = null;
    private List<ManifestEntry> m_PreDownloadBundleQueue = new List<ManifestEntry>();
    private ZEventBank m_EventBank = null;
    /// <summary>
    /// Keys that IsPriorityAvailable has already seen fully cached. Keys are only ever added, so
    /// once a priority reports true it keeps reporting true without rescanning.
    /// </summary>
    private readonly HashSet<int> m_AvailablePriorities = new HashSet<int>();
    private bool m_NeedsStartupDownloads = false;
    /// <summary>
    /// True only when startup needed blocking downloads and the cache still counts pending
    /// downloads when called with false.
    /// </summary>
    public bool NeedsStartupDownloads { get { return m_NeedsStartupDownloads && m_dlcCache.GetDownloadCount(false) > 0; } }
    /// <summary>
    /// Starts true. AndroidBuiltInBundleInitialize sets it false while copying and then stores
    /// whether the copy succeeded, and Initialize polls it until it is true again.
    /// </summary>
    private bool m_BundlesUnZippedSuccesfully = true;

    /// <summary>
    /// Read by DownloadEntryAndDependencies when it builds request flags.
    /// StartInitializationDownloads sets it true only while it starts the required startup
    /// requests, so they are held until ProcessQueuedDownloads starts them.
    /// </summary>
    public bool QueueDownloads { get; set;  }

    private List<DLCCache.DownloadEntry> m_DownloadSnapShot = null;

    /// <summary>
    /// High-water mark of snapshot progress. TakeDownloadSnapshot resets it to zero.
    /// </summary>
    private float m_SnapShotProgress;

    private static string s_ReleaseVersion;

    public const string kReleaseVersionPrefix = "R_";
    public const string kReleaseVersionPattern = "R_*";
    /// <summary>
    /// Built once from BundleVersion: if BundleVersion is X this returns "R_X". Shutdown clears it,
    /// and it also names the server folder and the in-progress files cleared at startup.
    /// </summary>
    public static string ReleaseVersion { 
      get {
        if (s_ReleaseVersion == null) {
          s_ReleaseVersion = kReleaseVersionPrefix + BundleVersion;
        }
        return s_ReleaseVersion;
      }
    }

    private List<ManifestVersion> m_ManifestVersionHistory = null;

    private static string s_BundleVersion = null;
    /// <summary>
    /// Uses the higher of the configured DLC version and the version the native plugin reports for
    /// the build. If they are equal, the configured string is used, and if no version is
    /// configured, the plugin's version is used. The result is cached until Initialize or Shutdown
    /// resets it.
    /// </summary>
    public static string BundleVersion {
      get {
        if (s_BundleVersion == null) {
          if (ConfigSettings.DLCBundleVersion != null) {
            if( ManifestEntry.VersionStringToVersion(ConfigSettings.DLCBundleVersion) < ManifestEntry.VersionStringToVersion(RenrobexPlugin.Instance.getBundleVersion()))
            {
              s_BundleVersion = RenrobexPlugin.Instance.getBundleVersion();
            }
            else
            {
              s_BundleVersion = ConfigSettings.DLCBundleVersion;
            }
          } else {
            s_BundleVersion = RenrobexPlugin.Instance.getBundleVersion();
          }
        }
        return s_BundleVersion;
      }
    }
    /// <summary>
    /// Download root for this release, for example the base URL followed by "/R_X".
    /// </summary>
    private string ServerPath { get { return ConfigSettings.DLCBaseUrl + "/" + ReleaseVersion; } }

    /// <summary>
    /// Builds a per-release key by joining "ManifestVersion_" and the release folder name.
    /// </summary>
    private string ManifestVersionGameConfigKey { get { return "ManifestVersion_" + ReleaseVersion; } }
    private bool m_StartupDownloadOverOTA;
    public bool StartupDownloadOverOTA { get { return m_StartupDownloadOverOTA; } }

    /// <summary>
    /// Groups that Initialize downloads as blocking work before CalculatePriorityNeed adds the
    /// progress-dependent groups.
    /// </summary>
    private static readonly ManifestEntry.DownloadPriority[] StartupPriorities = new ManifestEntry.DownloadPriority[]
    {
        ManifestEntry.DownloadPriority.Startup,
        //Chapter 1 and the relationship feature videos
        ManifestEntry.DownloadPriority.Movies_RelationshipFeature,
        ManifestEntry.DownloadPriority.Chapter1,
    };

    /// <summary>
    /// Started in the background only when every required startup group is already cached.
    /// </summary>
    private static readonly ManifestEntry.DownloadPriority[] OptionalStartupPriorities = new ManifestEntry.DownloadPriority[]
    {
        ManifestEntry.DownloadPriority.Movies_CharacterCameo,
    };

    private static LogEmitter s_Log = new LogEmitter(LogGroups.Content, "AssetBundleSystem");
    private static LogEmitter Log { get { return s_Log; } }

    public AssetBundleSystem () { }

    /// <summary>
    /// The listed interfaces include the player progress and throne systems that
    /// CalculatePriorityNeed reads and the shutdown hook that OnAppConfigUpdatedEvent calls.
    /// </summary>
    public Type[] GetDependencies() {
      return new Type[] {
        typeof(IUserManager),
        typeof(ISwrve),
        typeof(IGAEServiceSubsystem),
        typeof(IShutdownHook),
        typeof(IPlayerProgress),
        typeof(IOrangeThroneSystem)
      };
    }

    /// <summary>
    /// Each step depends on the one before it. The baseline manifest must be active before a newer
    /// one can be compared against it, the active manifest must be final before built-in bundles
    /// are copied from it, and availability must be computed from the copied files before downloads
    /// are chosen.
    /// </summary>
    public IEnumerator Initialize(SubsystemContainer container) {

      // Clears the cached version so that a configuration change since the last run is seen by
      // BundleVersion and the paths built from it.
      s_BundleVersion = null;
      m_dlcCache = new DLCCache();
      m_dlcCache.m_ServerRoot = ServerPath;
      // Called for the current release before any new request is made.
      m_dlcCache.ClearInProgressFiles(ReleaseVersion);

      Job waiter = new Job();

      //Load the built-in manifest and use it as a baseline
      waiter.Coroutine = LoadBuiltInManifest();
      yield return waiter;

      // Listen for events
      m_EventBank = new ZEventBank(
        ZEventBank.Listener<AppConfigUpdatedEvent>(OnAppConfigUpdatedEvent),
        ZEventBank.Listener<FileNotAvailableEvent>(OnFileMissingEvent),
        ZEventBank.Listener<DownloadCompleteEvent>(OnDownloadCompleteEvent),
        ZEventBank.Listener<DownloadFailedEvent>(OnDownloadFailedEvent)
      );

      // The history is sorted ascending, so this is the highest version. When that version is not
      // above the active one, DownloadLatestManifest returns at once.
      ManifestVersion latestManifest = GetLatestManifestVersion();
      waiter = new Job();
      waiter.Coroutine = DownloadLatestManifest(latestManifest.m_Release, latestManifest.m_Version, ManifestProcessType.SetActive);
      yield return waiter;

      waiter = new Job();
      waiter.Coroutine = AndroidBuiltInBundleInitialize();
      yield return waiter;

      // Waits one frame at a time while the copy reports failure. The flag only becomes true again
      // after a later successful run, such as one started by AlertClicked.
      while (!m_BundlesUnZippedSuccesfully) {
        yield return null;
      }

      // Runs only after the active manifest is settled and the built-in copies are in the cache.
      CleanUpOldCache(new Hashtable[] { m_ActiveDLCVersion.m_Manifest });

      RecomputeBundleAvailability(m_ActiveDLCVersion);

      StartInitializationDownloads();

      s_Log.Info("Initialize", "AssetBundleSystem completed initialization with ActiveDLCVersion {0}.", ActiveVersion );

      yield break;
    }

    /// <summary>
    /// Required groups are the fixed startup priorities plus the groups from player progress. If
    /// any required file is missing, those groups start as blocking downloads and the snapshot for
    /// progress display is taken. If nothing required is missing but optional files are, the
    /// optional groups start in the background instead.
    /// </summary>
    private void StartInitializationDownloads() {
      List<ManifestEntry.DownloadPriority> downloadPriorities = new List<ManifestEntry.DownloadPriority>();
      downloadPriorities.AddRange(StartupPriorities);
      downloadPriorities.AddRange(CalculatePriorityNeed());

      List<ManifestEntry.DownloadPriority> optionalPriorities = new List<ManifestEntry.DownloadPriority>();
      optionalPriorities.AddRange(OptionalStartupPriorities);

      long downloadRequired = 0;
      bool complete = CheckManifestComplete(m_ActiveDLCVersion.m_Manifest, downloadPriorities, out downloadRequired);

      QueueDownloads = true;
      if (!complete) {
        // Requests made here carry the queue flag because QueueDownloads is true, so they wait in
        // the cache's queue.
        StartManifestDownload(m_ActiveDLCVersion, downloadPriorities, DownloadFlags.Blocking);
        QueueDownloads = false;
        // Checked while the requests are still queued and before ProcessQueuedDownloads starts
        // them.
        m_StartupDownloadOverOTA = m_dlcCache.QueuedDownlaodsOverOTA();
        ProcessQueuedDownloads();
        // Set after the queue is started so the count reflects the downloads actually pending.
        m_NeedsStartupDownloads = m_dlcCache.GetDownloadCount(false) > 0;
        m_dlcCache.ProgressSnapshot(out m_DownloadSnapShot, false);
      }
      else if(!CheckManifestComplete(m_ActiveDLCVersion.m_Manifest, optionalPriorities, out downloadRequired))
      {
        //If there is nothing required but there is optional stuff, go for it. Might as well.
        StartManifestDownload(m_ActiveDLCVersion, optionalPriorities, DownloadFlags.None);
      }
    }

    /// <summary>
    /// Gathers the movie groups for every level of the furthest unlocked chapter without
    /// duplicates, adds the throne event and its level movies once that chapter's last level
    /// reaches the throne system's required level, and ends with the priority whose value is the
    /// chapter index plus one. For example, chapter index 2 adds priority value 3.
    /// </summary>
    private List<ManifestEntry.DownloadPriority> CalculatePriorityNeed()
    {
      var downloadPriorities = new List<ManifestEntry.DownloadPriority>();

      var curChapter = GameSystems.Get<IPlayerProgress>().GetFurthestUnlockedChapter();

      var allLevels = curChapter.GetAllLevels(true);
      foreach (var level in allLevels)
      {
        var video = MovieRequirementManifest.Instance.GetMovieRequirementPriority(level.Tuning.SceneObjectAssetName);
        for (int j = 0; j < video.Length; ++j)
        {
          if (!downloadPriorities.Contains(video[j]))
          {
            downloadPriorities.Add(video[j]);
          }
        }
      }

      var orangeThroneSystem = GameSystems.Get<IOrangeThroneSystem>();
      if (curChapter.LastLevel.OverallLevelIndex >= orangeThroneSystem.RequiredLevel)
      {
        downloadPriorities.Add(ManifestEntry.DownloadPriority.Event_OrangeThrone);
        var throneLevels = OrangeThroneSystem.GetAllOrangeThroneLevels();
        foreach (var level in throneLevels)
        {
          var video = MovieRequirementManifest.Instance.GetMovieRequirementPriority(level.SceneObjectAssetName);
          for (int j = 0; j < video.Length; ++j)
          {
            if (!downloadPriorities.Contains(video[j]))
            {
              downloadPriorities.Add(video[j]);
            }
          }
        }
      }

      // Added without a duplicate check, after all movie groups.
      downloadPriorities.Add((ManifestEntry.DownloadPriority)(curChapter.ChapterIndex + 1));

      return downloadPriorities;
    }

    /// <summary>
    /// Activates the newest manifest from the history, the same way Initialize does.
    /// </summary>
    private IEnumerator FindBestManifest() {
      List<ManifestVersion> manifestVersions = GetManifestVersionHistory();
      Job waiter = new Job();
      waiter.Coroutine = DownloadLatestManifest(manifestVersions[manifestVersions.Count-1].m_Release, manifestVersions[manifestVersions.Count-1].m_Version, ManifestProcessType.SetActive);
      yield return waiter;
    }

    /// <summary>
    /// Built once and cached. Index 0 is always the built-in "manifest.txt" with version 0, so the
    /// list is never empty. Cached files named "manifest_&lt;version&gt;" are kept if newer than
    /// the build's version and deleted otherwise. BundleVersion is added when it differs from the
    /// build's version and is not already listed, so a newer version named only by configuration
    /// gets downloaded. The list is then sorted ascending.
    /// </summary>
    private List<ManifestVersion> GetManifestVersionHistory() {

      if (m_ManifestVersionHistory == null) {
        string releaseVersion = BundleVersion;
        uint latestversion = ManifestEntry.VersionStringToVersion(releaseVersion);
        uint builtInVersion = ManifestEntry.VersionStringToVersion(RenrobexPlugin.Instance.getBundleVersion());
        m_ManifestVersionHistory = new List<ManifestVersion>();
        m_ManifestVersionHistory.Add(new ManifestVersion() { m_Version = 0, m_Release = kManifestFilename + ".txt" });
        if (Directory.Exists(DLCCache.CachePath)) {
          string[] manifestFiles = Directory.GetFiles(DLCCache.CachePath, "manifest_*", SearchOption.AllDirectories);
          for (int fileIndex = 0; fileIndex < manifestFiles.Length; fileIndex++) {
            // Takes the text after the first underscore as the version. For example, "manifest_X"
            // yields "X", and a file whose version is at or below the build's version is deleted.
            string[] strArray = Path.GetFileName(manifestFiles[fileIndex]).Split(new char[] { '_' });
            uint version = ManifestEntry.VersionStringToVersion(strArray[1]);
            if (version > builtInVersion) {
              m_ManifestVersionHistory.Add(new ManifestVersion() { m_Version = version, m_Release = strArray[1] });
            } else {
              File.Delete(manifestFiles[fileIndex]);
            }
          }
        }
        if (releaseVersion != RenrobexPlugin.Instance.getBundleVersion() && m_ManifestVersionHistory.Find(item => item.m_Version == latestversion) == null) {
          m_ManifestVersionHistory.Add(new ManifestVersion() { m_Version = latestversion, m_Release = releaseVersion });
        }
        m_ManifestVersionHistory.Sort(ManifestVersionComparer);
      }
      return m_ManifestVersionHistory;
    }

    /// <summary>
    /// Ascending order by numeric version, so the newest manifest ends up last in the history.
    /// </summary>
    private int ManifestVersionComparer(ManifestVersion x, ManifestVersion y) {
      return x.m_Version.CompareTo(y.m_Version);
    }

    /// <summary>
    /// Orders file paths by the numeric version that follows the first underscore in the file name.
    /// </summary>
    private int ManifestCompare(string x, string y) {
      uint versionX = ManifestEntry.VersionStringToVersion(Path.GetFileName(x).Split(new char[] { '_' })[1]);
      uint versionY = ManifestEntry.VersionStringToVersion(Path.GetFileName(y).Split(new char[] { '_' })[1]);
      return versionX.CompareTo(versionY);
    }

    private ManifestVersion GetLatestManifestVersion() {
      List<ManifestVersion> history = GetManifestVersionHistory();
      return history[history.Count - 1];
    }

    /// <summary>
    /// Unloads every bundle of the active manifest, including its loaded objects, and detaches the
    /// event listeners. It also clears the static version and LOD caches so that the next
    /// Initialize recomputes them.
    /// </summary>
    public void Shutdown() {
      foreach (DictionaryEntry dictEntry in m_ActiveDLCVersion.m_Manifest) {
        ManifestEntry currentEntry = dictEntry.Value as ManifestEntry;
        UnloadBundle(currentEntry);
      }
      // Release listener
      if (m_EventBank != null) m_EventBank.RemoveAll();
      s_BundleVersion = null;
      s_ReleaseVersion = null;
      s_MovieLOD = null;

      HttpDownloader.Shutdown();
      MovieRequirementManifest.Shutdown();
      
    }

    /// <summary>
    /// Requests the same entry again with no callback whenever the network is reported available.
    /// </summary>
    private void OnDownloadFailedEvent(DownloadFailedEvent e)
    {
      if (DLCCache.IsNetworkAvailable())
      {
        m_dlcCache.DownloadFile(e.m_DownloadEntry.ManifestEntry, null);
      }
    }

    /// <summary>
    /// Availability is recomputed first, since the finished file may complete a whole priority
    /// group. If the finished entry was waiting in the pre-download queue, it is loaded on success
    /// and removed. On any other state it stays queued, and only the first match is handled.
    /// </summary>
    private void OnDownloadCompleteEvent(DownloadCompleteEvent e)
    {
      RecomputeBundleAvailability(m_ActiveDLCVersion);

      for (int i = 0; i < m_PreDownloadBundleQueue.Count; i++)
      {
        if (e.m_DownloadEntry.ManifestEntry == m_PreDownloadBundleQueue[i])
        {
          var state = e.m_DownloadEntry.State;
          if (state != DownloadState.Success)
          {
            Log.Warning("OnDownloadCompleteEvent",
              "Download Complete Event caught with state other than success {0}",
              e.m_DownloadEntry.State.ToString());
          }
          else
          {
            // LoadBundle left this entry Unloaded while its reference count stayed positive, so
            // UpdateBundle now loads it from the cache.
            UpdateBundle(m_PreDownloadBundleQueue[i]);
            m_PreDownloadBundleQueue.RemoveAt(i);
          }
          break;
        }
      }
    }

    private void OnFileMissingEvent(FileNotAvailableEvent e)
    {
      if (DLCCache.IsNetworkAvailable())
      {
        m_dlcCache.DownloadFile(e.m_DownloadEntry.ManifestEntry, null);
      }
    }

    /// <summary>
    /// BundleVersion is cached, so this compares the version chosen at startup with the newly
    /// configured one, and it asks for a restart only when the configured version is strictly
    /// higher.
    /// </summary>
    private void OnAppConfigUpdatedEvent(AppConfigUpdatedEvent e) {
      if (ConfigSettings.DLCBundleVersion != null &&
        ManifestEntry.VersionStringToVersion(BundleVersion) < ManifestEntry.VersionStringToVersion(ConfigSettings.DLCBundleVersion))
      {
        GameSystems.Get<IShutdownHook>().RequestRestart("New DLC Available.");
      }
    }


    /*
         * GetAsync
         * Downloads assets async
         * if callback, called on completion with the UObject requested.
         */

    public void GetAsync(string assetBundleName, string assetName, Action<UnityEngine.Object> callback) {
      GetAsync<UnityEngine.Object>(assetBundleName, assetName, callback);
    }

    /// <summary>
    /// A null callback only logs and returns. An unknown bundle name gets a null callback at once,
    /// and an object already loaded under that name is returned synchronously. Otherwise the load
    /// runs asynchronously from entry.Bundle, which must already be loaded through SetLoad.
    /// </summary>
    public void GetAsync<T>(string assetBundleName, string assetName, Action<T> callback) where T : UnityEngine.Object {

      if (callback == null) {
        Log.Warning("GetAsync", "GetAsync({0}, {1}) called with null callback, likely an error", assetBundleName, assetName);
        return;
      }

      ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[assetBundleName];

      if (entry == null) {
        if (callback != null)
          callback(null);
        return;
      }
      UnityEngine.Object loadObject = FindLoadedAsset(assetName, entry);

      if (loadObject != null) {
        if (callback != null)
          callback(loadObject as T);
        return;
      }

      DateTime start = DateTime.Now;
      var reqAssetBundle = entry.Bundle.LoadAssetAsync(assetName);
      // The wait runs on the shared processor singleton's coroutine runner, and the callback fires
      // after the request completes.
      MonoSingleton<ZProcessor>.Instance.StartCoroutine(WaitForLoadCoroutine<T>(reqAssetBundle, callback, entry, start));
    }


    /*
     * Get     
     * loads assets synchronously
     */

    public UnityEngine.Object Get(string assetBundleName, string assetName) {

      // Same lookup order as GetAsync: manifest entry, then the entry's cache of loaded objects,
      // then a synchronous load from the bundle.
      ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[assetBundleName];

      if (entry == null)
        return null;

      UnityEngine.Object loadObject = FindLoadedAsset(assetName, entry);

      if (loadObject == null) {

        DateTime start = DateTime.Now;
        loadObject = entry.Bundle.LoadAsset(assetName);
        if (loadObject == null) {
          Log.Warning("Get", "Failed to load obejct from bundle {0} with name {1}.",
            entry.AssetName,
            assetName);
        }
        // Only non-null results are cached, so a name that failed to load is tried again from the
        // bundle on every call.
        return FinishAssetLoad(entry, start, loadObject);

      } else {
        return loadObject;
      }
    }

    /// <summary>
    /// Checks only that the name is in the active manifest, not that its file has been downloaded.
    /// </summary>
    public bool IsAssetBundle(string assetBundleName) {
      if (m_ActiveDLCVersion.m_Manifest.ContainsKey(assetBundleName))
        return true;

      return false;
    }

    public bool IsBundleAvailable(string bundleName) {
      if (IsAssetBundle(bundleName)) {
        ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[bundleName];
        return entry.IsAvailable;
      }
      return false;
    }

    /// <summary>
    /// Optional results are stored under the priority plus 100000 so they never collide with
    /// required-only results. For example, priority 3 is stored as 3 without optional entries and
    /// as 100003 with them. A missing optional file fails the check only when includeOptional is
    /// true.
    /// </summary>
    public bool IsPriorityAvailable(int priority, bool includeOptional = false) {
      int key = priority + (includeOptional ? 100000 : 0);
      //if we've already successfully checked then just pass, this could be a fairly long process.
      if (m_AvailablePriorities.Contains(key)) return true;
      foreach (ManifestEntry entry in m_ActiveDLCVersion.m_Manifest.Values)
      {
        if (((int)entry.Priority == priority) && !m_dlcCache.HasFile(entry, true))
        {
          //either the asset is required or we want the optional included in our check
          if (entry.Required || includeOptional)
          {
            return false;
          }
        }
      }
      m_AvailablePriorities.Add(key);
      return true;
    }

    /// <summary>
    /// Recursive. An entry counts as available only when each direct dependency is available in
    /// turn and every file in the manifest that shares a priority with the entry or one of its
    /// direct dependencies is cached. For example, a Chapter1 bundle depending on a Startup bundle
    /// needs every Chapter1 and Startup file. A dependency name missing from the manifest gives
    /// false. Only true results are stored on the entry.
    /// </summary>
    bool IsBundleAndDependenciesAvailable(ManifestEntry entry, DLCVersionInfo dlcVersion) {
      if (entry == null)
        return false;
      if (entry.IsAvailable)
        return true;

      Log.Assert(entry != null, "IsBundleAndDependenciesAvailable", "Null entry passed in");
      Log.Assert(dlcVersion.BundleDependencyManifest != null, "IsBundleAndDependenciesAvailable", "dlcVersion.BundleDependencyManifest is null");
      Log.Assert(dlcVersion.m_Manifest != null, "IsBundleAndDependenciesAvailable", "dlcVersion.m_Manifest is null");
      // We check each dependency, not the closure, so we need to make sure
      // we're checking the dependencies priorities here.
      HashSet<ManifestEntry.DownloadPriority> checkedPriorities = new HashSet<ManifestEntry.DownloadPriority>();
      checkedPriorities.Add(entry.Priority);
      string[] dependencies = dlcVersion.BundleDependencyManifest.GetDirectDependencies(entry.AssetName);
      for (int i = 0; i < dependencies.Length; i++) {
        ManifestEntry dependentEntry = (ManifestEntry)dlcVersion.m_Manifest[dependencies[i]];
        if (!IsBundleAndDependenciesAvailable(dependentEntry, dlcVersion))
          return false;

        // we found a new priority that hasn't been checked yet
        if (!checkedPriorities.Contains(dependentEntry.Priority))
        {
          checkedPriorities.Add(dependentEntry.Priority);
        }
      }

      // Scans the whole manifest once per call, so the cost grows with the manifest size times the
      // number of entries checked.
      foreach (ManifestEntry manifestEntry in dlcVersion.m_Manifest.Values) {
        if (checkedPriorities.Contains(manifestEntry.Priority) && !m_dlcCache.HasFile(manifestEntry, true))
          return false;
      }

      entry.IsAvailable = true;
      return true;
    }

    /// <summary>
    /// Entries already marked available are skipped, and this never sets the flag back to false.
    /// </summary>
    private void RecomputeBundleAvailability(DLCVersionInfo dlcVersion) {
      foreach (ManifestEntry entry in dlcVersion.m_Manifest.Values) {
        if (!entry.IsAvailable)
          IsBundleAndDependenciesAvailable(entry, dlcVersion);
      }
    }

    /// <summary>
    /// Downloads the whole priority group of the named bundle, not just that bundle. It returns
    /// true when at least one download was started and false for an unknown name or when nothing
    /// was missing.
    /// </summary>
    public bool RequestBundleDownload(string bundleName, DownloadFlags flags) {
      if (IsAssetBundle(bundleName)) {
        ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[bundleName];
        return (!StartManifestDownload(m_ActiveDLCVersion, entry.Priority, flags));
      }
      return false;
    }

    // if shouldAssert is true, it will trigger an error if the intended asset isn't found in the
    // manifest. Useful for AssetBundles that have optional variation styles (for variation on specific phones)
    public bool GetVariation(ref string assetBundleName, bool assertIfNotFound) {
      if (IsAssetBundle(assetBundleName)) {
        return true;
      }

      if (!assetBundleName.Contains("built-in")) {
        assetBundleName = assetBundleName + ".built-in";
      }

      if (IsAssetBundle(assetBundleName)) {
        return true;
      }
      if (assertIfNotFound) {
        s_Log.Error("GetVariation", "Bundle {0} does not exist. Can't get variation", assetBundleName);
      }
      return false;
    }

    /// <summary>
    /// Recurses through the Dependencies that SetLoad filled in. Before the first SetLoad of an
    /// entry, Dependencies is null and only the entry's own bundle is checked.
    /// </summary>
    public bool IsLoaded(string assetName) {
      ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[assetName];

      if (entry != null) {
        if (entry.Dependencies != null) {
          for (int i = 0; i < entry.Dependencies.Length; i++) {
            if (!IsLoaded(entry.Dependencies[i]))
              return false;
          }
        }
        return (entry.Bundle != null);
      }

      return false;
    }

    /// <summary>
    /// Looks for "&lt;name&gt;.ogv" in streaming assets at each LOD in LOD.Priorities order, using
    /// paths such as "Movies/intro.ogv_LOD&lt;p&gt;_&lt;version&gt;". Only a match at the first LOD
    /// counts as built-in. If nothing matched or a lower LOD matched, a cached download replaces it
    /// and the path becomes absolute. isAbsolute is left unchanged when nothing is found, and null
    /// is returned.
    /// </summary>
    public string GetMoviePath(string moviePath, ref bool isAbsolute) {
      string movieBundleName = Path.GetFileNameWithoutExtension(moviePath) + ".ogv";

      ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[movieBundleName];
      string assetStreamPath = null;
      bool isBuiltIn = false;
      for (int lod = 0; entry != null && lod < LOD.Priorities.Length; lod++)
      {
        string pathToCheck = "Movies/" + movieBundleName + kLOD + LOD.Priorities[lod].ToString() + "_" + entry.VersionString;

        if (AssetStream.FileExists(Application.dataPath, pathToCheck))
        {
          assetStreamPath = pathToCheck;
          isAbsolute = false;
          if (lod == 0)
          {
            isBuiltIn = true;
          }
          break;
        }
      }
      if (assetStreamPath == null || !isBuiltIn)
      {
        if (entry != null && m_dlcCache.HasFile(entry, false))
        {
          assetStreamPath = m_dlcCache.GetFilePath(entry);
          isAbsolute = true;
        }
      }

      return assetStreamPath;
    }

    /// <summary>
    /// True when any LOD copy exists in streaming assets or the cache holds the movie file, using
    /// the same paths as GetMoviePath.
    /// </summary>
    public bool IsMovieAvailable(string moviePath)
    {
      string movieBundleName = Path.GetFileNameWithoutExtension(moviePath) + ".ogv";

      ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[movieBundleName];
      string assetStreamPath = null;
      for (int lod = 0; entry != null && lod < LOD.Priorities.Length; lod++)
      {
        string pathToCheck = "Movies/" + movieBundleName + kLOD + LOD.Priorities[lod].ToString() + "_" + entry.VersionString;

        if (AssetStream.FileExists(Application.dataPath, pathToCheck))
        {
          return true;
        }
      }
      if (assetStreamPath == null)
      {
        if (entry != null && m_dlcCache.HasFile(entry, false))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Changes the entry's reference count and lets UpdateBundle load or unload the bundle.
    /// Dependencies are resolved, with GetVariation, and given the same SetLoad call only while
    /// entry.Dependencies is still null, so only an entry's first SetLoad changes its dependencies'
    /// counts. The count is clamped at zero with an error. Unknown names return false.
    /// </summary>
    public bool SetLoad(string assetName, bool enable) {
      ManifestEntry entry = (ManifestEntry)m_ActiveDLCVersion.m_Manifest[assetName];
      s_Log.Assert(entry != null, "SetLoad", "Missing an entry! {0}", assetName);

      if (entry != null && m_ActiveDLCVersion.BundleDependencyManifest != null && entry.Dependencies == null) {
        List<string> deps = new List<string>();
        string[] dependencies = m_ActiveDLCVersion.BundleDependencyManifest.GetDirectDependencies(assetName);
        for (int i = 0; i < dependencies.Length; i++) {
          string dependency = dependencies[i];
          GetVariation(ref dependency, true);
          SetLoad(dependency, enable);
          deps.Add(dependency);
        }
        entry.Dependencies = deps.ToArray();
      }

      if (entry != null) {
        if (enable) {
          entry.ReferenceCount++;
        } else {
          entry.ReferenceCount--;
          if (entry.ReferenceCount < 0) {
            entry.ReferenceCount = 0;
            s_Log.Error("SetLoad", "Reference count < 0, trying to unload things too many times!");
          }
        }
        UpdateBundle(entry);

        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// Blocking maps to no request flags, and any other value maps to Immediate before all
    /// downloads are restarted.
    /// </summary>
    public void RetryDownloads( DownloadFlags flags )
    {
      DLCCache.DownloadRequestFlags dlFlags = (flags & DownloadFlags.Blocking) != 0 ?
        DLCCache.DownloadRequestFlags.None : DLCCache.DownloadRequestFlags.Immediate;
      m_dlcCache.RestartDownloads(dlFlags);
    }

    /// <summary>
    /// Builds a placeholder entry for "manifest_&lt;release&gt;". If that file is cached, it is
    /// parsed and checked against the priorities. Otherwise the result is false, with zero reported
    /// as still required.
    /// </summary>
    private bool CheckManifestComplete(ManifestVersion manifestVersion, List<ManifestEntry.DownloadPriority> priorities, out long remainingDLRequired) {
      remainingDLRequired = 0;
      // The final argument is true only for version 0, the same value LoadBuiltInManifest passes
      // for the built-in manifest.
      ManifestEntry falseEntryForManifest = new ManifestEntry(kManifestFilename + "_" + manifestVersion.m_Release, manifestVersion.m_Version, true,
        0, ManifestEntry.DownloadPriority.Startup, manifestVersion.m_Version == 0 );
      if (m_dlcCache.HasFile(falseEntryForManifest, true)) {
        string manifestText = m_dlcCache.LoadFileAsString(falseEntryForManifest);
        Hashtable manifest = ParseManifest(manifestText);
        return CheckManifestComplete(manifest, priorities, out remainingDLRequired);
      }
      return false;
    }

    /// <summary>
    /// Adds up the sizes of missing files in the given priorities. For example, two missing entries
    /// of 100 and 250 bytes give 350 and return false. An empty priority list returns true with
    /// zero.
    /// </summary>
    private bool CheckManifestComplete(Hashtable processedManifest, List<ManifestEntry.DownloadPriority> priorities, out long remainingDLRequired) {
      remainingDLRequired = 0;
      bool complete = true;
      foreach (DictionaryEntry entry in processedManifest) {
        ManifestEntry manifestEntry = (ManifestEntry)entry.Value;
        if (priorities.Contains(manifestEntry.Priority)) {
          if (!m_dlcCache.HasFile(manifestEntry, true)) {
            remainingDLRequired += manifestEntry.Size;
            complete = false;
          }
        }
      }
      return complete;
    }

    /// <summary>
    /// Does nothing unless the version is above the active one. Both the cached-file path and the
    /// download path sit inside the network check, so with no network the manifest is left
    /// unchanged. Unless processType is DoNothing, the dependency manifest for the active version
    /// is then reloaded.
    /// </summary>
    private IEnumerator DownloadLatestManifest(string manifestRelease, uint version, ManifestProcessType processType = ManifestProcessType.SetActive) {
      if (version <= m_ActiveDLCVersion.m_ManifestVersion) {
        yield break;
      }

      ManifestEntry falseEntryForManifest = new ManifestEntry(kManifestFilename + "_" + manifestRelease, version, true,
        0, ManifestEntry.DownloadPriority.Startup, version == 0);

      if (DLCCache.IsNetworkAvailable(DLCCache.NetworkAvailabilityCheck.IgnoreCellDataFlag)) {
        if (m_dlcCache.HasFile(falseEntryForManifest, true)) {
          Log.Info("DownloadLatestManifest", "Loading From File manifest release {0}", manifestRelease );
          ManifestCallback(DownloadState.Success, falseEntryForManifest, processType);
        } else {
          WaitForCallback waiter = new WaitForCallback();
          Log.Info("DownloadLatestManifest", "Downloading manifest release {0}", manifestRelease );
          long id = m_dlcCache.DownloadFile(
            falseEntryForManifest, (status =>
            {
              ManifestCallback(status.State, falseEntryForManifest, processType);
              waiter.Callback();
            }), DLCCache.DownloadRequestFlags.None);
          // A returned id of 0 is treated as a request whose callback will never arrive, so the
          // waiter is released here to keep the coroutine from waiting forever.
          if (id == 0) {
            Log.Info("DownloadLatestManifest", "Loading failed for File manifest release {0}", manifestRelease);
            waiter.Callback();
          }
          yield return waiter;
        }

      }

      Log.Info("DownloadLatestManifest", "Finished loading manifest release {0}", manifestRelease );
      if (processType != ManifestProcessType.DoNothing) {
        Job waiter = new Job();
        waiter.Coroutine = UpdateDependencyManifest(m_ActiveDLCVersion);
        yield return waiter;
      }

      yield break;
    }

    /// <summary>
    /// Taking the maximum keeps the reported progress from moving backwards between calls.
    /// </summary>
    public float SnapshotDownloadProgress() {
      m_SnapShotProgress = Math.Max(m_SnapShotProgress, m_dlcCache.GetDownloadProgress(m_DownloadSnapShot));
      return m_SnapShotProgress;
    }

    public void TakeDownloadSnapshot(bool includeOptional = false) {
      m_dlcCache.ProgressSnapshot(out m_DownloadSnapShot, includeOptional);
      m_SnapShotProgress = 0.0f;
    }

    public List<DLCCache.DownloadEntry> Debug_GetSnapShot() {
      return m_DownloadSnapShot;
    }

    /// <summary>
    /// Reports whether anything was queued before the queue was started.
    /// </summary>
    public bool ProcessQueuedDownloads(bool promptOnNoNetwork = true) {
      bool hadQueuedDownloads = m_dlcCache.QueuedDownloadCount() > 0;
      m_dlcCache.StartQueuedDownloads(promptOnNoNetwork);
      return hadQueuedDownloads;
    }

    /// <summary>
    /// Any request without the Blocking flag is moved to background priority.
    /// </summary>
    public void InProgressDownloadsPriorityChange( DownloadFlags flags)
    {
      DLCCache.DownloadRequestFlags dlFlags = DLCCache.DownloadRequestFlags.None;
      if ((flags & DownloadFlags.Blocking) == 0)
      {
        dlFlags |= DLCCache.DownloadRequestFlags.Background;
      }
      m_dlcCache.InProgressDownloadPriorityChange(dlFlags);
    }

    /// <summary>
    /// Ignores any manifest that is not newer than the active one. On success with readable text,
    /// SetActive replaces both the active version and the whole entry table, so state held on
    /// entries of the old table is not carried over. A failed download leaves the active manifest
    /// unchanged.
    /// </summary>
    private void ManifestCallback(DownloadState downloadState, ManifestEntry entry, ManifestProcessType processType = ManifestProcessType.SetActive) {
      if (entry.Version <= m_ActiveDLCVersion.m_ManifestVersion) {
        Log.Warning("ManifestCallback", "Manifest version {0} was downloaded while active version was {1}", entry.Version, m_ActiveDLCVersion.m_ManifestVersion);
        return;
      }

      if (downloadState == DownloadState.Success) {
        string manifestText = m_dlcCache.LoadFileAsString(entry);
        if (manifestText != null) {
          Hashtable manifest = ParseManifest(manifestText);
          if (processType == ManifestProcessType.SetActive) {
            m_ActiveDLCVersion.m_ManifestVersion = entry.Version;
            m_ActiveDLCVersion.m_Manifest = manifest;
          }
        }
      }
    }

    /// <summary>
    /// The priority is recorded as checked before its entries are scanned, so groups that depend on
    /// each other do not recurse forever. Everything matches every entry. The result is true when
    /// no download had to be started.
    /// </summary>
    private bool StartManifestDownload(DLCVersionInfo dlcVersion, ref List<ManifestEntry.DownloadPriority> checkedPriorities, ManifestEntry.DownloadPriority priority = ManifestEntry.DownloadPriority.Everything, DownloadFlags flags = DownloadFlags.None) {
      bool allDownloadsComplete = true;
      checkedPriorities.Add(priority);
      foreach (DictionaryEntry entry in dlcVersion.m_Manifest) {
        ManifestEntry manifestEntry = (ManifestEntry)entry.Value;
        if (manifestEntry.Priority == priority || priority == ManifestEntry.DownloadPriority.Everything) {
          bool foundDownload = DownloadEntryAndDependencies(manifestEntry, dlcVersion, checkedPriorities, flags);
          if (foundDownload) {
            allDownloadsComplete = false;
          }
        }
      }
      return allDownloadsComplete;
    }

    private bool StartManifestDownload(DLCVersionInfo dlcVersion, ManifestEntry.DownloadPriority priority = ManifestEntry.DownloadPriority.Everything, DownloadFlags flags = DownloadFlags.None) {
      List<ManifestEntry.DownloadPriority> checkedPriorities = new List<ManifestEntry.DownloadPriority>();
      bool result = StartManifestDownload(dlcVersion, ref checkedPriorities, priority, flags);
      return result;
    }

    /// <summary>
    /// Returns true only when every listed priority needed no download.
    /// </summary>
    private bool StartManifestDownload(DLCVersionInfo dlcVersion, IEnumerable<ManifestEntry.DownloadPriority> priorities, DownloadFlags flags) {
      bool complete = true;
      foreach (ManifestEntry.DownloadPriority priority in priorities) {
        if (!StartManifestDownload(dlcVersion, priority, flags)) {
          complete = false;
        }
      }
      return complete;
    }

    private bool DownloadEntryAndDependencies(ManifestEntry entry,
      DLCVersionInfo dlcVersion, DownloadFlags flags) {
      List<ManifestEntry.DownloadPriority> checkedPriorities = new List<ManifestEntry.DownloadPriority>();
      return DownloadEntryAndDependencies(entry, dlcVersion, checkedPriorities, flags);
    }

    /// <summary>
    /// For each direct dependency that is in the manifest but not available and whose priority has
    /// not been visited, the whole priority group of that dependency is started. The entry's own
    /// file is then requested unless it is cached or already downloading. The result is true when
    /// anything was started, including a dependency group.
    /// </summary>
    private bool DownloadEntryAndDependencies(ManifestEntry entry, 
      DLCVersionInfo dlcVersion, List<ManifestEntry.DownloadPriority> alreadyChecked, DownloadFlags flags) {
      bool foundDownload = false;
      string[] dependencies = dlcVersion.BundleDependencyManifest.GetDirectDependencies(entry.AssetName);
      for (int i = 0; i < dependencies.Length; i++) {
        ManifestEntry dependentEntry = (ManifestEntry)dlcVersion.m_Manifest[dependencies[i]];
        if (dependentEntry != null && !IsBundleAndDependenciesAvailable(dependentEntry, dlcVersion)) {
          if (!alreadyChecked.Contains(dependentEntry.Priority))
          {
            foundDownload = true;
            StartManifestDownload(dlcVersion, ref alreadyChecked, dependentEntry.Priority, flags);
          }
        }
      }

      if (!m_dlcCache.HasFile(entry, true) && !m_dlcCache.DownloadInProgress(entry)) {
        // QueueDownloads selects flag value 1 and otherwise 0, and requests without Blocking also
        // get the Background flag.
        DLCCache.DownloadRequestFlags ourFlags = (DLCCache.DownloadRequestFlags)(QueueDownloads ? 1 : 0);
        if ((flags & DownloadFlags.Blocking) == 0) {
          ourFlags |= DLCCache.DownloadRequestFlags.Background;
        }
        m_dlcCache.DownloadFile(entry, new DownloadCallback(DownloadComplete), ourFlags);
        entry.LoadingState = ManifestEntry.LoadState.Loading;
        foundDownload = true;
      }
      return foundDownload;
    }

    public bool StartManifestDownloadForPriority(int priority, DownloadFlags flags)
    {
      return StartManifestDownload(m_ActiveDLCVersion, (ManifestEntry.DownloadPriority)priority, flags);
    }


    private void DownloadComplete(DownloadStatus status) {
      return;
    }

    /// <summary>
    /// Reads "manifest.txt" from streaming assets through WWW and makes it active at the build's
    /// bundle version, then loads its dependency manifest. Initialize runs this first, so later
    /// manifests only replace it when they are newer.
    /// </summary>
    private IEnumerator LoadBuiltInManifest() {
      string filename = string.Format("{0}.txt", kManifestFilename);
      ManifestEntry falseManifestEntry = new ManifestEntry(filename, 0, true, 0,
        ManifestEntry.DownloadPriority.Startup, true);
      string filepath = m_dlcCache.GetFilePath(falseManifestEntry, DLCCache.FilePathType.ForceStreamingAssetsPath);
      WWW loadWWW = new WWW(filepath);

      yield return loadWWW;

      string builtinManifest = loadWWW.text;
			
      loadWWW.Dispose();

      m_ActiveDLCVersion.m_ManifestVersion = ManifestEntry.VersionStringToVersion( RenrobexPlugin.Instance.getBundleVersion());
      m_ActiveDLCVersion.m_Manifest = ParseManifest(builtinManifest);
      Job waiter = new Job();
      waiter.Coroutine = UpdateDependencyManifest(m_ActiveDLCVersion);
      yield return waiter;

      yield break;
    }

    /// <summary>
    /// Does nothing for an empty manifest. The entry keyed by the platform name is taken from the
    /// cache first, then from the copy shipped in streaming assets, and otherwise downloaded. The
    /// coroutine waits in each case until BundleDependencyManifest has been set or the failure
    /// logged.
    /// </summary>
    IEnumerator UpdateDependencyManifest(DLCVersionInfo DLCInfo) {
      if (DLCInfo.m_Manifest.Count > 0) {
        string platform = DLCCache.GetPlatform();
        ManifestEntry entry = (ManifestEntry)DLCInfo.m_Manifest[platform];
        // Used only to test whether the file exists in the shipped assets. The load itself uses
        // the full streaming path.
        string relativePath = "AssetBundles/android/" + entry.AssetName + "_" + entry.VersionString;

        string streamingPath = m_dlcCache.GetFilePath(entry, DLCCache.FilePathType.ForceStreamingAssetsPath);

        if (m_dlcCache.HasFile(entry, true)) {
          LoadDependencyManifest(DownloadState.Success, entry, DLCInfo);
        } else if (AssetStream.FileExists(Application.dataPath, relativePath)) {
          WWW loadWWW = new WWW(streamingPath);
          yield return loadWWW;
          LoadDependencyManifest(entry, DLCInfo, loadWWW);
          loadWWW.Dispose();
        } else {
          WaitForCallback waiter = new WaitForCallback();
          m_dlcCache.DownloadFile(entry, (status =>
          {
            LoadDependencyManifest(status.State, entry, DLCInfo);
            waiter.Callback();
          }), DLCCache.DownloadRequestFlags.None);
          yield return waiter;
        }
      }
    }

    /// <summary>
    /// Takes the first asset in the bundle as the dependency manifest. Unload(false) releases the
    /// bundle but keeps loaded objects alive, so the manifest stays usable.
    /// </summary>
    private void LoadDependencyManifest(DownloadState state, ManifestEntry entry, DLCVersionInfo DLCInfo) {
      AssetBundle bundle = m_dlcCache.LoadFileAsAssetBundle(entry);
      if (bundle != null && state == DownloadState.Success) {
        var bundleObjects = bundle.LoadAllAssets();
        DLCInfo.BundleDependencyManifest = bundleObjects[0] as AssetBundleManifest;
        bundle.Unload(false);
      } else {
        s_Log.Error("LoadDependencyManifest", "Dependency Manifest load failed.");
      }
    }

    private void LoadDependencyManifest(ManifestEntry entry, DLCVersionInfo DLCInfo, WWW wwwInfo) {
      AssetBundle bundle = wwwInfo.assetBundle;
      if (bundle != null) {
        var bundleObjects = bundle.LoadAllAssets();
        DLCInfo.BundleDependencyManifest = bundleObjects[0] as AssetBundleManifest;
        bundle.Unload(false);
      } else {
        s_Log.Error("LoadDependencyManifest", "Dependency Manifest load from memory failed.");
      }
    }


    /// <summary>
    /// Linear search by object name, and the first match wins.
    /// </summary>
    private static UnityEngine.Object FindLoadedAsset(string assetName, ManifestEntry entry) {
      for (int i = 0; i < entry.LoadedObjectList.Count; i++) {
        if (assetName == entry.LoadedObjectList[i].name) {
          return entry.LoadedObjectList[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Adds a loaded object to the entry's list so that later Get and GetAsync calls can return it
    /// without loading again.
    /// </summary>
    private UnityEngine.Object FinishAssetLoad(ManifestEntry entry, DateTime start, UnityEngine.Object loadObject) {
      if (loadObject != null) {
        entry.LoadedObjectList.Add(loadObject);
      }
      TimeSpan timeSpan = DateTime.Now - start;
      return loadObject;
    }

    /// <summary>
    /// The callback runs even when the loaded asset is null or not of type T, and then receives
    /// null.
    /// </summary>
    IEnumerator WaitForLoadCoroutine<T>(AssetBundleRequest req, Action<T> callback, ManifestEntry entry, DateTime start) where T : UnityEngine.Object {
      yield return req;
      FinishAssetLoad(entry, start, req.asset);
      if (callback != null) {
        callback(req.asset as T);
      }
    }

    /// <summary>
    /// Only the Loaded state counts as loaded, so an entry left Loading or Unloaded with a positive
    /// count tries to load again. Dropping to zero unloads it.
    /// </summary>
    private void UpdateBundle(ManifestEntry entry) {
      bool isCurrentlyLoaded = entry.LoadingState == ManifestEntry.LoadState.Loaded;
      bool shouldBeLoaded = entry.ReferenceCount > 0;
      if (shouldBeLoaded && !isCurrentlyLoaded) {
        entry.LoadingState = ManifestEntry.LoadState.Loading;
        LoadBundle(entry);
      } else if (isCurrentlyLoaded && !shouldBeLoaded) {
        UnloadBundle(entry);
      }
    }

    /// <summary>
    /// A file that is not cached is added once to the pre-download queue, and the state ends as
    /// Unloaded until OnDownloadCompleteEvent loads it after the download.
    /// </summary>
    private void LoadBundle(ManifestEntry entry) {
      if (m_dlcCache.HasFile(entry, true)) {
        entry.Bundle = m_dlcCache.LoadFileAsAssetBundle(entry);
      } else if (!m_PreDownloadBundleQueue.Contains(entry)) {
        m_PreDownloadBundleQueue.Add(entry);
      }

      if (entry.Bundle == null) {
        entry.LoadingState = ManifestEntry.LoadState.Unloaded;
      } else {
        entry.LoadingState = ManifestEntry.LoadState.Loaded;
      }
    }

    /// <summary>
    /// Unload(true) destroys objects loaded from the bundle, so the cached object list is cleared
    /// as well to avoid handing out destroyed objects.
    /// </summary>
    private void UnloadBundle(ManifestEntry entry) {
      entry.LoadedObjectList.Clear();
      if (entry.Bundle != null) {
        entry.Bundle.Unload(true);
        entry.Bundle = null;
      }
      entry.LoadingState = ManifestEntry.LoadState.Unloaded;
    }

    /// <summary>
    /// Tracks one pending read from streaming assets together with the cache path it is written to
    /// and how to write it.
    /// </summary>
    struct AndroidBundleCopyInfo
    {
      public WWW WWW;
      public string WritePath;
      public DLCCache.FileType FileType;
    }

    //Android upgrade process.  Find DLC that was available for bundled files and unzip them to the DLC cache.  
    //This is a holding position until the next time OTA happens
    IEnumerator AndroidBuiltInBundleInitialize() {
      //Unzip the built-in bundles into the DLC cache if they are out of date or missing.
      List<string> builtInBundles = new List<string>(AssetStream.GetFiles(Application.dataPath, "AssetBundles/android"));
      for (int i = 0; i < builtInBundles.Count; i++) {
        builtInBundles[i] = Path.GetFileName(builtInBundles[i]);
      }

      m_BundlesUnZippedSuccesfully = false;

      List<AndroidBundleCopyInfo> loadingBundles = new List<AndroidBundleCopyInfo>();
      string dirPath = DLCCache.CachePath;
      if (!Directory.Exists(dirPath)) {
        Directory.CreateDirectory(dirPath);
      }
      foreach (DictionaryEntry dictionaryEntry in m_ActiveDLCVersion.m_Manifest) {
        var entry = dictionaryEntry.Value as ManifestEntry;
        // skip movies!
        if (entry.FileType == DLCCache.FileType.MovieFile)
        {
          continue;
        }

        string bundlePath = m_dlcCache.GetFilePath(entry, DLCCache.FilePathType.ForceCachePath);
        string jarPath = m_dlcCache.GetFilePath(entry, DLCCache.FilePathType.ForceStreamingAssetsPath);
        string assetName = Path.GetFileName(jarPath);

        if (!File.Exists(bundlePath) && builtInBundles.Contains(assetName)) {
          entry.IsBuiltIn = true;

          AndroidBundleCopyInfo info = new AndroidBundleCopyInfo()
          {
            WWW = new WWW(jarPath),
            WritePath = bundlePath,
            FileType = entry.FileType
          };

          loadingBundles.Add(info);
        }
      }

      // Set by an exception or by a written file that does not exist, and it ends the loop at the
      // next check.
      bool errorOnUnzip = false;
      //Unzip all the bundles.  If there are many they can each take a long time and need to be done at the same time
      while (loadingBundles.Count > 0 && !errorOnUnzip) {
        for (int i = 0; i < loadingBundles.Count; ++i) {
          var info = loadingBundles[i];

          if (info.WWW.isDone) {
            try {
              if (info.FileType == DLCCache.FileType.AssetBundleFile) {
                MemoryStream ms = new MemoryStream(info.WWW.bytes);
                using (FileStream write = File.Create(info.WritePath)) {
                  using (GZipInputStream decompressor = new GZipInputStream(ms)) {
                    FileUtils.CopyTo(decompressor, write);
                  }
                }
              } else {
                // just write out the .ogv.  we don't compress those at all yet
                File.WriteAllBytes(info.WritePath, info.WWW.bytes);
              }
            } catch (Exception e) {
              // deal with any issues
              if (File.Exists(info.WritePath)) {
                File.Delete(info.WritePath);
              }
              Log.Error("AndroidBuiltInBundleInitialize", "Exception: {0}", e.Message);
              errorOnUnzip = true;
              break;
            }
            info.WWW.Dispose();
            loadingBundles.RemoveAt(i);
            // Steps back after RemoveAt so the item that moved into this slot is not skipped.
            i--;

            if (!File.Exists(info.WritePath)) {
              errorOnUnzip = true;
              Log.Error("AndroidBuiltInBundleInitialize", "Exception: File failed to Unzip/Copy and no exception was caught.");
              break;
            }
          }
        }
        yield return null;
      }

      m_BundlesUnZippedSuccesfully = !errorOnUnzip;
    }

    private void AlertClicked(string response)
    {
      // Unsubscribes itself first so that each alert answer restarts the copy only once.
      EtceteraAndroidManager.alertButtonClickedEvent -= AlertClicked;
      MonoSingleton<ZProcessor>.Instance.StartCoroutine(AndroidBuiltInBundleInitialize());
    }

    /**************************************************************************************
     * Manifest Parsing stuff    Try and make it robust for version changes 
     *************************************************************************************/
    private Hashtable ParseManifest(string manifestText) {
      Hashtable assets = new Hashtable( );
      char[] lineSplit = new char[] { ',' };


      string[] lines = manifestText.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

      foreach (string line in lines) {
        string[] items = line.Split(lineSplit);
        if (items.Length == 5) {
          string entryName = items[0];
          if (!assets.Contains(entryName)) {
            ManifestEntry manifestEntry = new ManifestEntry(
              entryName,
              Convert.ToUInt32(items[1], 16),
              true,
              Convert.ToInt64(items[2]),
              (ManifestEntry.DownloadPriority)Convert.ToInt32(items[3]),
              Convert.ToBoolean(items[4]),
              m_dlcCache);
            assets.Add(entryName, manifestEntry);
          }
        }
      }
      return assets;
    }

    /// <summary>
    /// Pairs an asset name with a list of versions that starts with the version passed in.
    /// </summary>
    private class EntryCollection {
      public string AssetName;
      public List<uint> Versions;

      public EntryCollection(string assetName, uint version, DLCCache.FileType fileType) {
        AssetName = assetName;
        Versions = new List<uint>();
        Versions.Add(version);
      }
    }

    /// <summary>
    /// SetActive replaces the active manifest. DoNothing parses without activating and also skips
    /// the dependency-manifest reload.
    /// </summary>
    enum ManifestProcessType {
      SetActive = 0,
      DoNothing
    }

    /// <summary>
    /// m_Release is the text after "manifest_" in a cached file name, or "manifest.txt" for the
    /// built-in entry with version 0.
    /// </summary>
    private class ManifestVersion {
      public uint m_Version;
      public string m_Release;
    }

    private static string s_MovieLOD;

    public const string kLOD = "_LOD";

    /// <summary>
    /// Built once as "_LOD" plus the first LOD priority and cleared by Shutdown. For example, a
    /// first priority of 2 gives "_LOD2".
    /// </summary>
    public static string MovieLOD {
      get {
        if (s_MovieLOD == null) {
          s_MovieLOD = kLOD + LOD_LEVEL;      
        }
        return s_MovieLOD;
      }
    }
    /// <summary>
    /// The first entry of LOD.Priorities, which GetMoviePath and IsMovieAvailable also try first.
    /// </summary>
    public static int LOD_LEVEL { get { return LOD.Priorities[0]; } }
  }
}

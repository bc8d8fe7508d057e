/*
 * Manages the lifecycle of one map zone. A coroutine collects the zone's asset reference and the
 * movie download priorities its chapter's levels need. It waits for the blocking downloads,
 * instantiates the zone prefab and builds its nodes, moving State from Unloaded through
 * Downloading and Loading to Loaded. Unload tears down a loaded zone, but while a load is in
 * flight it only records the request; the coroutine then honors that request instead of calling
 * LoadCompleteHandler. SetIndex indexes the player's chapters and is compared with the map's
 * highest unlocked zone. The node range from the constructor or UpdateNodeRange is used only when
 * node setup runs.
 */
using com.ea.btn;
using leash.core.assetbundles;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.assetbundlesystem;
using leash.game.progress;
using leash.game.puzzle;
using leash.game.resourcemanager;
using leash.game.ui;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapZoneRuntimeData {
    public Action LoadCompleteHandler;
    public LoadingState State;
    public string PrefabName;
    public int SetIndex;

    public GameObject LoadedPrefab;
    public MapZone Zone;
    public string LoadedAssetBundle;
    /// <summary>
    /// Set by Unload while State is Downloading or Loading, and checked once the load coroutine
    /// finishes.
    /// </summary>
    bool m_UnloadRequested;

    /// <summary>
    /// World-space horizontal bounds are the zone's local extent shifted by its offset transform's
    /// x. For example, offset x 100 and MinXExtent -20 give 80. Both read 0 while no zone is
    /// loaded.
    /// </summary>
    public float MinXExtent => ((Zone != null) ? (Zone.OffsetTransform.position.x + Zone.MinXExtent) : 0.0f);
    public float MaxXExtent => ((Zone != null) ? (Zone.OffsetTransform.position.x + Zone.MaxXExtent) : 0.0f);

    WeakAssetReference m_MapRef;

    int m_firstNodeIndex;
    int m_lastNodeIndex;

	public bool IsAvailable
	{
		get
		{
			// With no reference there is nothing to download, so the zone counts as unavailable.
			if (m_MapRef == null) {
                return false;
            }
            return m_MapRef.IsAvailable;
		}
	}

    public MapZoneRuntimeData(int setIndex, WeakAssetReference assetRef, int firstNode, int lastNode) {
        State = LoadingState.Unloaded;
        SetIndex = setIndex;
        m_firstNodeIndex = firstNode;
        m_lastNodeIndex = lastNode;
        m_MapRef = assetRef;
    }

    /// <summary>
    /// Only stores the range; a zone already set up keeps its nodes until a later load reaches
    /// SetupNodes.
    /// </summary>
    public void UpdateNodeRange(int firstNode,int lastNode)
    {
        m_firstNodeIndex = firstNode;
        m_lastNodeIndex = lastNode;
    }

    public IEnumerator StartAsyncLoad(DownloadFlags flags, bool promptOnNoNetwork=true) {
        // Cleared before the state check, so calling this again during a running load drops any
        // pending unload request even though the call itself then does nothing.
        m_UnloadRequested = false;
        if (State != LoadingState.Unloaded) {
            yield break;
        }

        // Any state but Unloaded exits above, so a call during Downloading, Loading or Loaded
        // starts no second load.
        State = LoadingState.Downloading;
        var bundleSys = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.assetbundles.IAssetBundleSystem>();

        // Entries in priorities are awaited below; entries in backgroundDownloads are only started
        // after the wait and never awaited.
        var priorities = new List<ManifestEntry.DownloadPriority>();
        var backgroundDownloads = new List<ManifestEntry.DownloadPriority>();

        var playerProgress = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
        var chapterRuntime = playerProgress.Chapters[SetIndex];
        for (int i = 0; i < chapterRuntime.Levels.Count; ++i) {
            var level = chapterRuntime.Levels[i];
            var moviesRequirements = MovieRequirementManifest.Instance.GetMovieRequirementPriority(level.Tuning.SceneObjectAssetName);
            for (int j = 0; j < moviesRequirements.Length; ++j) {
                // A priority not yet available goes to the blocking list. One already listed or
                // already available is queued for background download when the check with the
                // second argument true reports it unavailable.
                if (!priorities.Contains(moviesRequirements[j]) && !bundleSys.IsPriorityAvailable((int)moviesRequirements[j])) {
                    priorities.Add(moviesRequirements[j]);
                } else if (!backgroundDownloads.Contains(moviesRequirements[j]) && !bundleSys.IsPriorityAvailable((int)moviesRequirements[j], true)) {
                    backgroundDownloads.Add(moviesRequirements[j]);
                }
            }
        }

        var orangeThrone = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IOrangeThroneSystem>();
        // Once the chapter's last level reaches the required level, the event's own content and
        // every event level's movies become blocking too, with no background path for them.
        if (chapterRuntime.LastLevel.OverallLevelIndex >= orangeThrone.RequiredLevel) {
            if (!bundleSys.IsPriorityAvailable((int)ManifestEntry.DownloadPriority.Event_OrangeThrone)) {
                priorities.Add(ManifestEntry.DownloadPriority.Event_OrangeThrone);
            }

            var orangeThroneLevels = OrangeThroneSystem.GetAllOrangeThroneLevels();
            foreach (var level in orangeThroneLevels) {
                var moviesRequirements = MovieRequirementManifest.Instance.GetMovieRequirementPriority(level.SceneObjectAssetName);
                for (int j = 0; j < moviesRequirements.Length; ++j) {
                    if (!priorities.Contains(moviesRequirements[j]) && !bundleSys.IsPriorityAvailable((int)moviesRequirements[j])) {
                        priorities.Add(moviesRequirements[j]);
                    }
                }
            }
        }

        // If the map asset is present and nothing is blocking, all waiting is skipped.
        if (!m_MapRef.IsAvailable || priorities.Count > 0) {
            // Downloads started while QueueDownloads is true are batched, then
            // ProcessQueuedDownloads starts them together, passing promptOnNoNetwork on.
            bundleSys.QueueDownloads = true;
            if (!m_MapRef.IsAvailable) {
                m_MapRef.TryDownloadObject(flags);
            }
            for (int i = 0; i < priorities.Count; ++i) {
                bundleSys.StartManifestDownloadForPriority((int)priorities[i],flags);
            }
            bundleSys.QueueDownloads = false;
            bundleSys.ProcessQueuedDownloads(promptOnNoNetwork);
            bundleSys.TakeDownloadSnapshot();
            bool moviesAvailable = false;
           
            bool failed = false;
            // The listeners exist only for the wait inside this using block; a failed save or a
            // cancelled network-lost prompt sets failed.
            using (new ZEventBank(
                new ZEventBank.ListenerSet[] {
                    ZEventBank.Listener((FileSaveFailedEvent _) => { failed = true; }),
                    ZEventBank.Listener((UINetworkLost.Cancelled _) => { failed = true; })
                }
            ))
            {
                while (!m_MapRef.IsAvailable || !moviesAvailable)
                {
                   // On failure the load ends in the Unloaded state without calling
                   // LoadCompleteHandler or a deferred Unload, so StartAsyncLoad can be run again.
                   if (failed) { State = LoadingState.Unloaded; yield break; }

                    yield return null;

                    // Rechecked each frame after yielding, so the loop exits only when the map
                    // asset and every blocking priority are available.
                    moviesAvailable = true;
                    for (int i = 0; i < priorities.Count; ++i) {
                        if (!bundleSys.IsPriorityAvailable((int)priorities[i])) {
                            moviesAvailable = false;
                            break;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < backgroundDownloads.Count; ++i) {
            bundleSys.StartManifestDownloadForPriority((int)backgroundDownloads[i], flags);
        }

        // if we were loading in a cloud zone (e.g. via map jump to the prev
        // which IS ALSO how we download the zone for the first time, in which
        // case we would not be zone NOT_LOADED (because StartAsync is not even
        // called since the zone is not CLOUD), we could be in the METADATA_
        // AVAILABLE state. Thus, here we check again whether the zone is
        // eligible to be loaded in context to the latest player progression
        // status.
        if (SetIndex > SagaMap.Get.HighestUnlockedZone) {
            State = LoadingState.Unloaded;
            yield break;
        }

        State = LoadingState.Loading;

        // The load result is polled each frame until LoadedObject is set.
        m_MapRef.LoadAssetAsync<GameObject>(null);
        while(m_MapRef.LoadedObject == null) {
            yield return null;
        }
        var prefab = (GameObject)m_MapRef.LoadedObject;
        // The prefab is cloned; the loaded asset itself stays referenced until Unload calls
        // UnloadAsset.
        if (prefab != null) {
            LoadedPrefab = (GameObject)GameObject.Instantiate(prefab);
            UIPrefabber.UpdateMaterials(LoadedPrefab);
        }

        if (LoadedPrefab != null) {
            LoadedPrefab.SetActive(true);
            Zone = LoadedPrefab.GetComponent<MapZone>();
            
            // We need to set the Reward level and spawn it before SetupNodes because of the mapjump sliding animations
            SagaMap.Get.ZoneLoaded(SetIndex);
            Zone.m_RewardBuilder.SetRewardLevel(chapterRuntime.LastLevel.OverallLevelIndex + 1);

            if (Zone.m_UpcomingPetBuilder != null) {
                Zone.m_UpcomingPetBuilder.Build(chapterRuntime.LastLevel.OverallLevelIndex + 1);
            }

            yield return null;

            // A frame is yielded after the reward and pet builders run. Node setup then runs as
            // its own coroutine on the ZProcessor singleton, and this load resumes only when it
            // completes.
            yield return MonoSingleton<ZProcessor>.Instance.StartCoroutine(Zone.SetupNodes(SetIndex,m_firstNodeIndex, m_lastNodeIndex));

            SagaMap.Get.PostZoneLoadSetup(SetIndex);
            
            StaticLogEmitter.Assert(Zone != null, LogGroups.Game, "MapZoneRuntimeData", "StartAsyncLoad", "MapZone component missing: {0}", LoadedPrefab);
            State = LoadingState.Loaded;
        }
        else {
            StaticLogEmitter.Assert(LoadedPrefab != null, LogGroups.Game, "MapZoneRuntimeData", "StartAsyncLoad", "Failed to load map zone prefab at Resources/Map/{0}", PrefabName);
            State = LoadingState.Unloaded;
        }

        // A deferred unload replaces the completion callback. If the load ended Unloaded, Unload
        // does nothing and no handler runs.
        if (m_UnloadRequested) {
            Unload();
        } else if (LoadCompleteHandler != null) {
            LoadCompleteHandler();
        }
    }

    public void Unload() {
        // An in-flight load is not torn down here; the coroutine calls Unload again when it
        // finishes. In the Unloaded state nothing happens.
        if (State == LoadingState.Downloading || State == LoadingState.Loading) {
            m_UnloadRequested = true;
        } else if (State == LoadingState.Loaded) {
            if (LoadedPrefab != null) {
                var globalUI = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IUIGlobal>();
                // Destruction is immediate while a wipe is active or when no global UI exists, and
                // staggered otherwise.
                bool isInWipe = (globalUI == null) || globalUI.inWipe;
                var flags = isInWipe ? 0 : ZDestroy.Flags.StaggerDestroy;
                ZDestroy.Destroy(LoadedPrefab, 0f, flags);
                LoadedPrefab = null;
                Zone = null;
            }

            // The bundle's load is released only when LoadedAssetBundle names something the bundle
            // system recognizes as a bundle.
            if (!string.IsNullOrEmpty(LoadedAssetBundle)) {
                var assetBundleSys = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.assetbundles.IAssetBundleSystem>();
                if (assetBundleSys.IsAssetBundle(LoadedAssetBundle)) {
                    assetBundleSys.SetLoad(LoadedAssetBundle, false);
                }
            }


            if (m_MapRef.LoadedObject != null) {
                m_MapRef.UnloadAsset();
            }
            State = LoadingState.Unloaded;
        }
    }
}

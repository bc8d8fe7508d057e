/*
 * Subsystem whose initialization waits until the asset bundle system's startup downloads are done.
 * It first reports, through the UI, any storage or download-cache failure recorded earlier. It
 * then loops: while the network is reachable it shows a loading bar and polls once a second, and
 * while it is not it raises a no-network event once and checks again each frame. m_RaisedNoNetwork
 * links the two branches, so the event is raised once per outage and downloads are retried when
 * the network returns.
 */
using System;
using System.Collections;
using leash.core.assetbundles;
using leash.core.subsystems;
using leash.game.ui;
using UnityEngine;

namespace leash.game.assetbundles
{
    public class AssetBundleDownloader : ISubsystem, IAssetBundleDownloader
    {
        /// <summary>
        /// True from the raising of the no-network event until the network comes back; it gates
        /// both the single raise and the retry.
        /// </summary>
        private bool m_RaisedNoNetwork = false;

        public Type[] GetDependencies()
        {
            return new Type[]
            {
                typeof(IUIGlobal),
                typeof(leash.core.assetbundles.IAssetBundleSystem)
            };
        }

        public IEnumerator Initialize(SubsystemContainer container)
        {
            IUIGlobal uiGlobal = container.Get<IUIGlobal>();
            leash.core.assetbundles.IAssetBundleSystem assetBundleSystem = leash.core.subsystems.GameSystems.Get<leash.core.assetbundles.IAssetBundleSystem>();

            if (uiGlobal != null)
            {
                if (FileUtils.StorageWriteError || DLCCache.Failures != DLCCache.FailureTypes.None)
                {
                    bool isDriveFull = (DLCCache.Failures & DLCCache.FailureTypes.OutOfStorage) != DLCCache.FailureTypes.None;
                    const int diskFullHresult = 112;
                    // 112 is sent only when the out-of-storage bit is set; any other failure
                    // reports 0.
                    int failureHresult = isDriveFull ? diskFullHresult : 0;
                    uiGlobal.OnFileSaveFailedEvent(new FileSaveFailedEvent(new DLCCache.DownloadEntry(), failureHresult, false));

                    DLCCache.Failures = DLCCache.FailureTypes.None;
                }

                while (assetBundleSystem.NeedsStartupDownloads)
                {
                    // When startup downloads may use the over-the-air connection, the
                    // cellular-permission check is skipped.
                    DLCCache.NetworkAvailabilityCheck checkFlags = assetBundleSystem.StartupDownloadOverOTA ? DLCCache.NetworkAvailabilityCheck.None : DLCCache.NetworkAvailabilityCheck.CheckForCellularNetworkPermission;
                    if (DLCCache.IsNetworkAvailable(checkFlags))
                    {
                        if (m_RaisedNoNetwork)
                        {
                            m_RaisedNoNetwork = false;

                            assetBundleSystem.RetryDownloads(DownloadFlags.Blocking);
                        }

                        uiGlobal.ShowLoadingBarOnWipe(assetBundleSystem.SnapshotDownloadProgress);
                        // The inner poll ends when downloads finish or the network drops, and
                        // control returns to the outer loop.
                        while (assetBundleSystem.NeedsStartupDownloads && DLCCache.IsNetworkAvailable(checkFlags))
                        {
                            yield return new WaitForSeconds(1.0f);
                        }
                    }
                    else if (m_RaisedNoNetwork == false)
                    {
                        m_RaisedNoNetwork = true;
                        DLCCache.RePromptOnNoNetwork = true;

                        ZEventSystem.Raise(new NetworkNotAvailableEvent(DLCCache.UseCellularNetwork));
                    }

                    yield return null;
                }
            }

            DLCCache.RePromptOnNoNetwork = false;

            yield break;
        }

        private IEnumerator Wait(float p)
        {
            yield return new WaitForSeconds(p);
        }

        public void Shutdown()
        {
        }
    }
}

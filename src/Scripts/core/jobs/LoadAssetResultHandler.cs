/*
 * Lets a job coroutine yield a LoadAsset request, or any enumerable of them, and be re-queued once
 * every requested asset has finished loading. TryHandleResult creates an AssetLoader that starts
 * each load. A load comes from an asset bundle when one is named and loaded; otherwise it runs
 * through Resources.LoadAsync, driven by a coroutine on ZProcessor. Each completion writes
 * Succeeded and Asset into its request, bumps a shared atomic counter and invokes the request's
 * callback. The load that brings the counter to the expected count adds the job back to the queue.
 */
using leash.core.assetbundles;
using leash.core.logging;
using leash.core.subsystems;
using System.Collections;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace leash.core.jobs
{
    public class LoadAssetResultHandler : JobQueue.CoroutineResultHandler
    {
        private class AssetLoader
        {
            private readonly JobQueue m_Queue;

            private readonly Job m_Job;

            /// <summary>
            /// Incremented with Interlocked so completions from any callback are counted
            /// atomically; reaching m_LoadsExpected adds the job to the queue.
            /// </summary>
            private int m_LoadsCompleted;

            private readonly int m_LoadsExpected;

            public AssetLoader(JobQueue queue, Job job, LoadAsset la)
            {
                m_Queue = queue;
                m_Job = job;
                // The counter starts at 0, so the single completion callback makes it 1 and
                // re-queues the job.
                m_LoadsExpected = 1;
                this.SetupLoad(la);
            }

            public AssetLoader(JobQueue queue, Job job, LoadAsset[] laArray)
            {
                m_Queue = queue;
                m_Job = job;
                m_LoadsExpected = 0;
                // Starting at -1 and incrementing once after setup keeps the count from reaching
                // the total while loads are still being started, even if some finish
                // synchronously. Example: with three requests, one of them null, the null one
                // moves -1 to 0, the final increment makes 1, and the two real loads bring the
                // count to 3, which re-queues the job once.
                m_LoadsCompleted = -1;
                if (laArray != null)
                {
                    m_LoadsExpected = laArray.Length;
                    for (int i = 0; i < laArray.Length; i++)
                    {
                        if (laArray[i] != null && !string.IsNullOrEmpty(laArray[i].AssetName))
                        {
                            this.SetupLoad(laArray[i]);
                        }
                        else
                        {
                            // Null requests and ones without an asset name are counted as done
                            // without loading anything.
                            Interlocked.Increment(ref this.m_LoadsCompleted);
                        }
                    }
                }

                if (Interlocked.Increment(ref this.m_LoadsCompleted) == this.m_LoadsExpected)
                {
                    this.m_Queue.Add(this.m_Job);
                }
            }

            private void SetupLoad(LoadAsset request)
            {
                // No bundle name means a plain Resources load.
                if (string.IsNullOrEmpty(request.AssetBundleName))
                {
                    ResourceRequest resourceRequest = Resources.LoadAsync(request.AssetName);

                    MonoSingleton<ZProcessor>.Instance.StartCoroutine(this.WaitForResource(resourceRequest, request));
                }
                else
                {
                    this.SetupLoadFromAssetBundle(request);
                }
            }

            private void SetupLoadFromAssetBundle(LoadAsset request)
            {
                // Attempt to load the asset from the assetbundle, and if it fails attempt to load it from resources
                bool attemptResourceLoad = true;
                IAssetBundleSystem assetBundleSystem = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
                if (assetBundleSystem != null)
                {
                    if (!assetBundleSystem.IsAssetBundle(request.AssetBundleName))
                    {
                        StaticLogEmitter.Warning(LogGroups.Content, "LoadAssetResultHandler", "SetupLoadFromAssetBundle",
                            "'{0}' is not a valid asset bundle.", request.AssetBundleName);
                    }
                    else
                    {
                        // GetVariation takes the name by ref and may replace it, so the loaded
                        // check and the load both use the resulting name.
                        assetBundleSystem.GetVariation(ref request.AssetBundleName, false);
                        if (!assetBundleSystem.IsLoaded(request.AssetBundleName))
                        {
                            StaticLogEmitter.Warning(LogGroups.Content, "LoadAssetResultHandler", "SetupLoadFromAssetBundle",
                                "'{0}' is a valid asset bundle but isn't loaded.", request.AssetBundleName);
                        }
                        else
                        {
                            assetBundleSystem.GetAsync(request.AssetBundleName, request.AssetName, asset =>
                            {
                                // Bundle loads count as succeeded when a non-null asset comes
                                // back.
                                this.AssetLoadedCallback(request, asset, asset != null);
                            });
                            attemptResourceLoad = false;
                        }
                    }
                }

                // If we can't load it from the asset bundle, then attempt to load it from resources
                if (attemptResourceLoad)
                {
                    ResourceRequest resourceRequest = Resources.LoadAsync(request.AssetName);

                    MonoSingleton<ZProcessor>.Instance.StartCoroutine(this.WaitForResource(resourceRequest, request));
                }
            }

            private IEnumerator WaitForResource(ResourceRequest resourceRequest, LoadAsset request)
            {
                // Yielding the ResourceRequest resumes the coroutine once Unity finishes the async
                // load.
                yield return resourceRequest;

                bool succeeded = resourceRequest.asset != null && resourceRequest.isDone;

                this.AssetLoadedCallback(request, resourceRequest.asset, succeeded);
            }

            private void AssetLoadedCallback(LoadAsset request, Object asset, bool succeeded)
            {
                request.Succeeded = succeeded;
                request.Asset = asset;

                int loadsCompleted = Interlocked.Increment(ref this.m_LoadsCompleted);

                if (loadsCompleted == this.m_LoadsExpected)
                {
                    this.m_Queue.Add(this.m_Job);
                }

                // The callback runs after the job may already be back in the queue, and it
                // receives the completed and expected counts.
                if (request.Callback != null)
                {
                    request.Callback(request, loadsCompleted, this.m_LoadsExpected);
                }
            }
        }

        public override bool TryHandleResult(JobQueue queue, Job job, object coroutineResult)
        {
            LoadAsset loadAsset = coroutineResult as LoadAsset;

            if (loadAsset != null)
            {
                new AssetLoader(queue, job, loadAsset);
                return true;
            }

            System.Collections.Generic.IEnumerable<LoadAsset> loadAssetEnumerable =
                coroutineResult as System.Collections.Generic.IEnumerable<LoadAsset>;
            if (loadAssetEnumerable != null)
            {
                // An array is used as is; other enumerables are copied once with ToArray.
                LoadAsset[] loadAssets = loadAssetEnumerable as LoadAsset[] ?? loadAssetEnumerable.ToArray();
                if (loadAssets.Length == 0)
                {
                    // Nothing to load, so the job is re-queued straight away.
                    queue.Add(job);
                }
                else
                {
                    new AssetLoader(queue, job, loadAssets);
                }

                return true;
            }

            // False tells the queue that this value was not handled here.
            return false;
        }
    }
}

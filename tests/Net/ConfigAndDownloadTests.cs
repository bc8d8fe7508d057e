using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameServer;
using leash.core.config;
using leash.core.config.model;
using leash.core.network;
using leash.core.shutdown;
using leash.core.assetbundles;
using leash.game.assetbundlesystem;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Net
{
	public class ConfigAndDownloadTests
	{
		private static GameServerStandIn Begin()
		{
			StandIn.Reset();
			Samite.Initialize();
			return NetTestServer.Start();
		}

		[Fact]
		public void AppConfigFromTheCdnIsAppliedAndSaved()
		{
			GameServerStandIn server = Begin();
			server.AppConfigJson = "{\"host\":\"127.0.0.1\",\"dlcBuildID\":\"1.0.3\",\"logLevel\":0}";
			GAEHelper.EnsureInstanceCreated();
			GAEAppConfigService.Instance.ClearCache();
			RemoteAppConfigDTO loaded = null;
			ZEventSystem.EventDelegate<AppConfigLoadedEvent> onLoaded = e => loaded = e.AppConfig;
			ZEventSystem.AddListener(onLoaded);

			GAEAppConfigService.Instance.LoadFromServer(null);
			NetTestServer.RunUntil(() => loaded != null && GAEAppConfigService.Instance.HasPersistedStateOnFilesystem);
			ZEventSystem.RemoveListener(onLoaded);
			server.AppConfigJson = GameServerStandIn.DefaultAppConfigJson;

			Assert.Equal("127.0.0.1", loaded.host);
			Assert.Equal(GAEHelper.Source.SERVER, GAEAppConfigService.Instance.CurrentSource);
			Assert.Equal("1.0.3", ConfigSettings.DLCBundleVersion);
			Assert.Single(server.RequestsTo("/cdn/appconfig/" + ConfigSettings.ServerEnv + "/" + ConfigSettings.ConfigVersion + "/entry"));
			Assert.Contains("1.0.3", File.ReadAllText(Path.Combine(Samite.PersistentDataPath, GAEAppConfigService.kFilename)));
		}

		// No config comes from the CDN: after its retries the service falls back to the config the app ships (no saved
		// copy yet), which is applied and saved; the next time none comes, to that saved copy.
		[Fact]
		public void WhenNoConfigComesTheServiceFallsBackToTheShippedConfigThenToItsSavedCopy()
		{
			GameServerStandIn server = Begin();
			GAEHelper.EnsureInstanceCreated();
			GAEAppConfigService.Instance.ClearCache();
			server.Fail("/cdn/", 500);	// forgotten by the next test's fresh start

			GAEAppConfigService.Instance.LoadFromServer(null);
			NetTestServer.RunUntil(() => GAEAppConfigService.Instance.CurrentSource == GAEHelper.Source.DEFAULT && GAEAppConfigService.Instance.HasPersistedStateOnFilesystem);
			Assert.Equal(4, server.RequestsTo("/cdn/").Count);	// the first try and its 3 retries

			GAEAppConfigService.Instance.LoadFromServer(null);
			NetTestServer.RunUntil(() => GAEAppConfigService.Instance.CurrentSource == GAEHelper.Source.FILESYSTEM);
		}

		[Fact]
		public void CreateUriBuildsEndpointAddressesOnTheGameServer()
		{
			GameServerStandIn server = Begin();
			Assert.Equal(server.BaseAddress + "/rest/user/42/gamestate", GAEHelper.Instance.CreateUri(UserGamestate.kGamestateEndpoint, "42"));
		}

		[Fact]
		public void DownloadedContentLandsInTheCacheAndIsAnnounced()
		{
			GameServerStandIn server = Begin();
			DLCCache cache = new DLCCache();
			cache.m_ServerRoot = ConfigSettings.DLCBaseUrl + "/R_1.0.0";
			ManifestEntry entry = new ManifestEntry("chapter1", 0x10000000, true, 40, ManifestEntry.DownloadPriority.Chapter1, false, cache);
			server.PutFile("/dlc/R_1.0.0/AssetBundles/android/chapter1_10000000", "{\"assets\":[\"Config/MapZoneConfig\"]}");
			bool announced = false;
			ZEventSystem.EventDelegate<DownloadCompleteEvent> onComplete = e => announced |= e.m_DownloadEntry.ManifestEntry == entry;
			ZEventSystem.AddListener(onComplete);

			DownloadStatus? done = null;
			cache.DownloadFile(entry, status => done = status);
			NetTestServer.RunUntil(() => done.HasValue && announced);
			ZEventSystem.RemoveListener(onComplete);

			Assert.Equal(DownloadState.Success, done.Value.State);
			Assert.True(cache.HasFile(entry, false));
			Assert.Equal(0, cache.GetDownloadCount(false));
			Assert.NotNull(cache.LoadFileAsAssetBundle(entry));
		}

		[Fact]
		public void AMissingFileOnTheServerEndsTheDownloadAsFailed()
		{
			Begin();
			DLCCache cache = new DLCCache();
			cache.m_ServerRoot = ConfigSettings.DLCBaseUrl + "/R_9.9.9";
			ManifestEntry entry = new ManifestEntry("missing", 1, true, 10, ManifestEntry.DownloadPriority.Startup, false, cache);

			DownloadStatus? done = null;
			cache.DownloadFile(entry, status => done = status);
			NetTestServer.RunUntil(() => done.HasValue);

			Assert.Equal(DownloadState.Failed, done.Value.State);
			Assert.Equal(404, done.Value.HttpErrorStatus);
			Assert.False(cache.HasFile(entry, true));
			Assert.Equal(1, cache.GetDownloadCount(false));
		}

		[Fact]
		public void QueuedDownloadsWithNoNetworkRaiseNetworkNotAvailable()
		{
			Begin();
			DLCCache cache = new DLCCache();
			cache.m_ServerRoot = ConfigSettings.DLCBaseUrl + "/R_1.0.0";
			ManifestEntry entry = new ManifestEntry("chapter2", 1, true, 10, ManifestEntry.DownloadPriority.Chapter2, false, cache);
			bool raised = false;
			ZEventSystem.EventDelegate<NetworkNotAvailableEvent> onRaised = e => raised = true;
			ZEventSystem.AddListener(onRaised);
			Application.internetReachability = NetworkReachability.NotReachable;
			try
			{
				cache.DownloadFile(entry, null, DLCCache.DownloadRequestFlags.Queued);
				cache.StartQueuedDownloads(true);
			}
			finally
			{
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				ZEventSystem.RemoveListener(onRaised);
			}

			Assert.True(raised);
			Assert.Equal(1, cache.QueuedDownloadCount());
		}

		// A new device whose app manifest names a start-up bundle, chapter1, that is not in yet, and the content server that
		// holds it and the dependency manifest; answers the bundles' folder on the server.
		private static string ServeAStartupBundle()
		{
			Pets.Tests.User.UserGame.Reset();
			ConfigSettings.DLCBundleVersion = null;
			Directory.CreateDirectory(Application.streamingAssetsPath);
			File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "manifest.txt"), "android,10000000,10,0,False\nchapter1,10000000,40,0,False\n");
			string bundles = "/dlc/" + AssetBundleSystem.ReleaseVersion + "/AssetBundles/android/";
			Pets.Tests.User.UserGame.Server.PutFile(bundles + "android_10000000", "{\"assets\":[],\"dependencies\":{\"chapter1\":[]}}");
			Pets.Tests.User.UserGame.Server.PutFile(bundles + "chapter1_10000000", "{\"assets\":[\"Config/MapZoneConfig\"]}");
			return bundles;
		}

		// The app's manifest names a start-up bundle that is not in yet: the bundle system fetches the dependency manifest
		// and the bundle from the content server, announces it available, and loads its assets.
		[Fact]
		public void AssetBundleSystemDownloadsTheStartupBundlesOfItsManifestAndLoadsTheirAssets()
		{
			string bundles = ServeAStartupBundle();

			Assert.True(Pets.Tests.User.UserGame.Start(typeof(IAssetBundleSystem)));
			IAssetBundleSystem system = Pets.Tests.User.UserGame.Get<IAssetBundleSystem>();
			NetTestServer.RunUntil(() => system.IsBundleAvailable("chapter1"));
			system.SetLoad("chapter1", true);

			Assert.NotNull(system.Get("chapter1", "MapZoneConfig"));
			Assert.Single(Pets.Tests.User.UserGame.Server.RequestsTo(bundles + "chapter1_10000000"));
		}

		// The downloader that GameStartup registers holds the start (the loading bar on the wipe) until the start-up bundles
		// of the manifest are in: when the container's start completes, they are available.
		[Fact]
		public void AssetBundleDownloaderHoldsTheStartUntilTheStartupBundlesAreIn()
		{
			ServeAStartupBundle();

			Assert.True(Pets.Tests.User.UserGame.Start(typeof(leash.game.assetbundles.IAssetBundleDownloader)));
			IAssetBundleSystem system = Pets.Tests.User.UserGame.Get<IAssetBundleSystem>();

			Assert.True(system.IsBundleAvailable("chapter1"));
			Assert.False(system.NeedsStartupDownloads);
			Assert.NotNull(Object.FindObjectOfType<leash.game.ui.LoadingBar>());
		}

		// Content newer than the app's (the app config's DLC build) asks the app to restart, to take it in.
		[Fact]
		public void AssetBundleSystemAsksForARestartWhenTheAppConfigNamesNewerContent()
		{
			Pets.Tests.User.UserGame.Reset();
			ConfigSettings.DLCBundleVersion = null;
			try
			{
				Assert.True(Pets.Tests.User.UserGame.Start(typeof(IAssetBundleSystem)));
				IShutdownHook hook = Pets.Tests.User.UserGame.Get<IShutdownHook>();
				PropertyInfo restartRequested = hook.GetType().GetProperty("RestartRequested");
				Assert.False((bool)restartRequested.GetValue(hook));

				Pets.Tests.User.UserGame.EditAppConfig(c => c["dlcBuildID"] = "9.9.9");
				GAEAppConfigService.Instance.ClearCache();
				GAEAppConfigService.Instance.LoadFromServer(null);
				NetTestServer.RunUntil(() => (bool)restartRequested.GetValue(hook));
			}
			finally
			{
				ConfigSettings.DLCBundleVersion = null;
			}
		}

		[Fact]
		public void CellularDataIsUsedOnlyOnceThePlayerAllowsIt()
		{
			Begin();
			Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
			try
			{
				DLCCache.UseCellularNetwork = false;
				Assert.False(DLCCache.IsNetworkAvailable(DLCCache.NetworkAvailabilityCheck.CheckForCellularNetworkPermission));
				Assert.True(DLCCache.NeedCellNetworkPermission);
				Assert.True(DLCCache.IsNetworkAvailable(DLCCache.NetworkAvailabilityCheck.IgnoreCellDataFlag));
				DLCCache.UseCellularNetwork = true;
				Assert.True(DLCCache.IsNetworkAvailable());
			}
			finally
			{
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
				DLCCache.UseCellularNetwork = false;
				DLCCache.NeedCellNetworkPermission = false;
			}
		}
	}
}

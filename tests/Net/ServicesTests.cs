using System.Collections.Generic;
using GameServer;
using leash.core.config;
using leash.core.logging;
using leash.core.network;
using leash.game.analytics;
using leash.game.progress;
using leash.game.resourcemanager;
using leash.game.usermanager;
using Newtonsoft.Json.Linq;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Net
{
	public class ServicesTests
	{
		// A ConfigSwitch on an object that the frame loop wakes: the object stays active only when the config agrees.
		private static GameObject Switched(string key, bool isSet)
		{
			GameObject go = new GameObject("Switched " + key);
			go.SetActive(false);
			ConfigSwitch configSwitch = go.AddComponent<ConfigSwitch>();
			configSwitch.m_KeyValuePairs = new List<ConfigSwitch.ConfigSet> { new ConfigSwitch.ConfigSet { m_Key = key, m_IsSet = isSet } };
			go.SetActive(true);
			return go;
		}

		[Fact]
		public void TuningValuesComeFromGameDataAndTheAppConfigsOverridesAndSwitchObjects()
		{
			UserGame.Reset();
			UserGame.EditAppConfig(c => c["gameConfigOverrides"] = new JObject { ["EnableInGameInviteSystem"] = false });
			bool updated = false;
			ZEventSystem.EventDelegate<GameConfigUpdatedEvent> onUpdated = e => updated = true;
			ZEventSystem.AddListener(onUpdated);
			try
			{
				Assert.True(UserGame.Start(typeof(IGameConfigManager), typeof(IGAEServiceSubsystem)));
				UserGame.RunUntil(() => updated && !Config.getValue("EnableInGameInviteSystem", true));
			}
			finally
			{
				ZEventSystem.RemoveListener(onUpdated);
			}

			Assert.True(UserGame.Get<IGameConfigManager>().ConfigLoaded);
			Assert.True(Config.getValue("EnableNotificationPrompt", false));		// Config/GameData
			Assert.Equal("absent", Config.getValue("NoSuchKey", "absent"));
			Assert.True(Switched("EnableNotificationPrompt", true).activeSelf);
			Assert.False(Switched("EnableInGameInviteSystem", true).activeSelf);
		}

		[Fact]
		public void AWeakAssetReferenceLoadsItsAssetByGuidThroughTheResourceManager()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IResourceManager)));
			WeakAssetReference level = new WeakAssetReference("level-001", "Level_001");

			Assert.True(level.IsAvailable);
			PuzzleLevel loaded = level.LoadAsset<PuzzleLevel>();
			Assert.NotNull(loaded);

			Object scene = null;
			new WeakAssetReference("puzzle-scene", "PuzzleScene").LoadAssetAsync<GameObject>(o => scene = o);
			UserGame.RunUntil(() => scene != null);
			Assert.Equal("PuzzleScene", scene.name);
			Assert.Null(new WeakAssetReference(string.Empty, string.Empty).LoadAsset<PuzzleLevel>());
		}

		[Fact]
		public void AnalyticsSendsTheLastRunsPendingRoundEndAndErrorsToSynergyTracking()
		{
			UserGame.Reset();
			ZUserKeys.SetString(UserGameKeys.LocalKeys.PendingRoundEndEvent, "{\"eventType\":\"RoundEnd\",\"level\":\"3\"}");
			Assert.True(UserGame.Start(typeof(IAnalytics), typeof(IUserManager), typeof(IPlayerProgress)));

			NimbleBridge_Tracking.StandInEvent pending = Assert.Single(NimbleBridge_Tracking.StandInEvents);
			Assert.Equal("SYNERGYTRACKING::CUSTOM", pending.EventType);
			Assert.Equal("3", pending.Parameters["level"]);
			Assert.Equal(string.Empty, ZUserKeys.GetString(UserGameKeys.LocalKeys.PendingRoundEndEvent, string.Empty));

			Analytics.LogErrorTelemetryEvent("Title", "Description");
			Dictionary<string, string> error = NimbleBridge_Tracking.StandInEvents[1].Parameters;
			Assert.Equal(((int)SynergyTrackingEventType.EVT_GAME_ERROR_GAMEPLAY).ToString(), error["eventType"]);
			Assert.Equal("Title", error["keyValue01"]);
			Assert.Equal("Description", error["keyValue02"]);
		}

		[Fact]
		public void LogglyPostsTheGamesLogsOnceTheAppConfigTurnsItOn()
		{
			UserGame.Reset();
			GameServerStandIn server = UserGame.Server;
			int flags = ConfigSettings.LoggingFlags;
			UserGame.EditAppConfig(c =>
			{
				c["logLevel"] = (int)(LogFlags.LogLevelError | LogFlags.LogLevelWarning | LogFlags.LogLevelInfo | LogFlags.LogUseLoggly);
				c["logFilterInfos"] = new JArray { new JObject { ["Level"] = 0, ["Exclude"] = false } };
			});
			try
			{
				Assert.True(UserGame.Start(typeof(IGAEServiceSubsystem)));
				LogEmitter log = new LogEmitter(LogGroups.App, "NetTests");
				// The logger sends what it gathered every few seconds, on the next line logged after them.
				UserGame.RunUntil(() =>
				{
					log.Info("Loggly", "a line for loggly");
					return server.RequestsTo("/loggly/").Count > 0;
				});
			}
			finally
			{
				ConfigSettings.LoggingFlags = flags;
			}

			GameServerStandIn.RecordedRequest sent = server.RequestsTo("/loggly/")[0];
			Assert.Equal("POST", sent.Method);
			Assert.StartsWith("/loggly/bulk/", sent.Path);
			Assert.Contains("a line for loggly", sent.Text);
		}
	}
}

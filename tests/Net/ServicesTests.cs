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

		// The shipped app config turns Loggly on (its log flags, a filter that leaves out info lines, every player opted in):
		// a run's warnings reach the Loggly server (the stand-in, where ConfigSettings.LogglyUriFormat points). The logger
		// sends what it gathered on a line logged once its interval (3 s) is over: here the lines of a tap on level 1's node.
		[Fact]
		public void TheShippedConfigSendsARunsWarningsToLoggly()
		{
			UserGame.StartOnTheMap();
			System.DateTime interval = System.DateTime.UtcNow.AddSeconds(3.5);
			UserGame.RunUntil(() => System.DateTime.UtcNow > interval);
			Assert.True(Host.Program.Play("press pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)"));

			UserGame.RunUntil(() => UserGame.Server.RequestsTo("/loggly/").Exists(r => r.Text.Contains("dynamicDifficultyVariants is null")));
			GameServerStandIn.RecordedRequest sent = UserGame.Server.RequestsTo("/loggly/")[0];
			Assert.Equal("POST", sent.Method);
			Assert.StartsWith("/loggly/bulk/", sent.Path);
			Assert.DoesNotContain("\"logLevel\":\"Info\"", string.Join("", UserGame.Server.RequestsTo("/loggly/").ConvertAll(r => r.Text)));
		}

		// An app config that turns Loggly on without filters: the logger still sends the lines it gathers, every one (its filter
		// check includes them all then). It sends on a line logged once its interval is over: here a warning each second.
		[Fact]
		public void WithoutLogFiltersLogglySendsEveryLine()
		{
			UserGame.StartOnTheMap(() => UserGame.EditAppConfig(c => c.Remove("logFilterInfos")));
			LogEmitter log = new LogEmitter(LogGroups.App, "ServicesTests");
			System.DateTime next = System.DateTime.UtcNow;

			UserGame.RunUntil(() =>
			{
				if (System.DateTime.UtcNow > next)
				{
					log.Warning("WithoutLogFilters", "a warning");
					next = System.DateTime.UtcNow.AddSeconds(1);
				}
				return UserGame.Server.RequestsTo("/loggly/").Exists(r => r.Text.Contains("a warning"));
			});
			Assert.Contains("\"logLevel\":\"Info\"", string.Join("", UserGame.Server.RequestsTo("/loggly/").ConvertAll(r => r.Text)));
		}
	}
}

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using com.ea.pets.model.proto;
using GameServer;
using leash.core.config;
using Newtonsoft.Json.Linq;
using leash.core.swrve;
using leash.game.systems;
using leash.game.usermanager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
	// Plays Unity's part at the start: points the game at the server stand-in and a data folder, builds the
	// start scene "pets" (GameStartup and the GameObjects of its serialized fields) and the prefabs the game loads.
	public static class StartScene
	{
		public const string kSceneName = "pets";

		public static GameServerStandIn Server { get; private set; }

		// Where the server stand-in keeps its users, saved states and linked accounts between runs (null: a folder
		// "host-server" beside the data folder).
		public static string ServerFolder { get; set; }

		// The Facebook friends of the host's player.
		public static readonly string[] kFriendIds = { "200000000000002", "200000000000003" };

		// The host's listener of the game's states, added each time the start scene is built.
		public static ZEventSystem.EventDelegate<leash.game.state.GameStateEvent> StateListener;

		public static void Prepare(string dataPath)
		{
			StandIn.DataPath = dataPath;
			StandIn.ResourcesPath = RepositoryResources();
			if (Server == null)
			{
				Server = GameServerStandIn.Start(ServerFolder ?? Path.Combine(Path.GetDirectoryName(dataPath), "host-server"));
			}
			// The phone's id: made on the data folder's first run and kept there, so that a new data folder is a new phone.
			string deviceId = Path.Combine(dataPath, "device-id");
			if (!File.Exists(deviceId))
			{
				Directory.CreateDirectory(dataPath);
				File.WriteAllText(deviceId, Guid.NewGuid().ToString("N"));
			}
			SystemInfo.deviceUniqueIdentifier = File.ReadAllText(deviceId);
			string appConfig = Path.Combine(StandIn.ResourcesPath, "Config", "remoteconfig.json");
			if (File.Exists(appConfig))
			{
				Server.AppConfigJson = File.ReadAllText(appConfig);
				ListCatalogue(JObject.Parse(Server.AppConfigJson));
			}
			// The seed table of the shipped levels, which the seed server serves and the advice server works from.
			Server.PutFile("/dda/android/seed.txt", File.ReadAllText(Path.Combine(StandIn.ResourcesPath, "DDSeedTable.json")));
			// The app's streaming assets (its content manifest and the bundles' dependency manifest), installed with the app;
			// the content server's files (Resources/DLC), served under /dlc/.
			string streaming = Path.Combine(StandIn.ResourcesPath, "StreamingAssets");
			foreach (string file in Directory.GetFiles(streaming, "*", SearchOption.AllDirectories))
			{
				string installed = Path.Combine(Application.streamingAssetsPath, Path.GetRelativePath(streaming, file));
				Directory.CreateDirectory(Path.GetDirectoryName(installed));
				File.Copy(file, installed, true);
			}
			string dlc = Path.Combine(StandIn.ResourcesPath, "DLC");
			foreach (string file in Directory.GetFiles(dlc, "*", SearchOption.AllDirectories))
			{
				Server.PutFile("/dlc/" + Path.GetRelativePath(dlc, file).Replace('\\', '/'), File.ReadAllBytes(file));
			}
			// The game server's Orange Throne data: the levels of the shipped level config's event 1 (the first of each group).
			Server.PutFile("/pets/ot/1", "[0, 0]");
			PointGameAt(Server);
			if (Facebook.Unity.FB.StandInFriends.Count == 0)
			{
				// The player's Facebook account, as a real one: two friends, one who sent a life and one who asks for one.
				Facebook.Unity.FB.StandInFriends.Add(new Facebook.Unity.FB.StandInFriend { Id = kFriendIds[0], FirstName = "Fern", LastName = "Friend" });
				Facebook.Unity.FB.StandInFriends.Add(new Facebook.Unity.FB.StandInFriend { Id = kFriendIds[1], FirstName = "Gus", LastName = "Pal" });
				Facebook.Unity.FB.StandInReceiveRequest(kFriendIds[0], "A life for you", "{\"life\":1,\"isrequest\":false}");
				Facebook.Unity.FB.StandInReceiveRequest(kFriendIds[1], "Send me a life", "{\"life\":1,\"isrequest\":true}");
			}
			// The friends' games on the game server: Fern has played three levels, Gus one (the leaderboard's levels).
			Server.PutState(kFriendIds[0], FriendState(900, 1200, 700));
			Server.PutState(kFriendIds[1], FriendState(800));
			Prefabs.Register();
			Device.Install();
			// Built with the start-up prefabs, once the game config is in.
			StandIn.RegisterPrefab("DynamicDifficulty", g => g.AddComponent<DynamicDifficultyManager>());
			StandIn.RegisterScene(kSceneName, Build);
			StandIn.RegisterScene("RestartTransition", () => new GameObject("SceneLoader").AddComponent<SceneLoader>());
		}

		// A saved game state whose first levels have the given scores.
		public static byte[] FriendState(params int[] scores)
		{
			ChapterSaveData chapter = new ChapterSaveData();
			foreach (int score in scores)
			{
				chapter.Levels.Add(new LevelSaveData { Scores = score });
			}
			PlayerStateDTO state = new PlayerStateDTO { PlayerProgress = new PlayerProgressSaveData() };
			state.PlayerProgress.Chapters.Add(chapter);
			MemoryStream bytes = new MemoryStream();
			new com.ea.pets.model.Serializer().Serialize(bytes, state);
			return bytes.ToArray();
		}

		// The store's own listing (the billing stand-in's catalogue): each product the app config sells, at its price.
		public static void ListCatalogue(JObject config)
		{
			foreach (JToken product in config["mtxProducts"] ?? new JArray())
			{
				NimbleBridge_MTX.StandInAddCatalogItem((string)product["google_id"], float.Parse((string)product["price"], CultureInfo.InvariantCulture), (bool)product["consumable"]);
			}
		}

		// Starts the game as Unity does: loads the start scene (its objects wake and start on the next frames).
		public static void Start(string dataPath)
		{
			Prepare(dataPath);
			SceneManager.LoadScene(kSceneName);
		}

		// The data the game ships: Resources/ at the repository's root (this file is host/StartScene.cs).
		private static string RepositoryResources([CallerFilePath] string thisFile = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "Resources"));
		}

		// The game's settings name the real servers; here they name the stand-in.
		public static void PointGameAt(GameServerStandIn server)
		{
			Uri address = new Uri(server.BaseAddress);
			ConfigSettings.ConfigCdnUrl = server.BaseAddress + "/cdn";
			ConfigSettings.GameServerProtocol = address.Scheme;
			ConfigSettings.GameServerHost = address.Host;
			ConfigSettings.GameServerPort = address.Port;
			ConfigSettings.AdminServerUrl = server.BaseAddress + "/admin";
			ConfigSettings.ParseServerUrl = server.BaseAddress + "/parse";
			ConfigSettings.LogglyUriFormat = server.BaseAddress + "/loggly/bulk/{0}/tag/{1}";
			ConfigSettings.DLCBaseUrl = server.BaseAddress + "/dlc";
			ConfigSettings.DDARequestEndpointURL = server.BaseAddress + "/advice/{0}/{1}";
			ConfigSettings.DDOfflineSeedEndpoint = server.BaseAddress + "/dda/{0}/seed.txt";
			leash.core.inbox.InboxService.gameInboxServerHost = server.BaseAddress + "/inbox";
		}

		private static void Build()
		{
			if (StateListener != null)
			{
				ZEventSystem.AddListener(StateListener);
			}
			GameObject camera = new GameObject("StartupCamera");
			Camera startupCamera = camera.AddComponent<Camera>();

			GameObject ui = new GameObject("UIGlobal");
			Prefabs.BuildUIGlobal(ui);
			Set(ui.GetComponent<UIGlobal>(), "m_RewardPrefab", Resources.Load<GameObject>("UI/Reward"));
			GameObject user = new GameObject("UserManager");
			user.AddComponent<zUserManager>();
			GameObject swrve = new GameObject("Swrve");
			swrve.AddComponent<ZSwrve>();

			GameObject prefabber = new GameObject("StartupPrefabber");
			Prefabber startupPrefabber = prefabber.AddComponent<Prefabber>();
			StartScene.Set(startupPrefabber, "m_Prefabs", new System.Collections.Generic.List<GameObject> { Resources.Load<GameObject>("Application"), Resources.Load<GameObject>("FriendFlixUser"), Resources.Load<GameObject>("CoinPurchaseProducts"), Resources.Load<GameObject>("Credits"), Resources.Load<GameObject>("DynamicDifficulty"), Resources.Load<GameObject>("AdManager"), Resources.Load<GameObject>("InitialFlow") });
			BuildIfNotFinal buildIfNotFinal = prefabber.AddComponent<BuildIfNotFinal>();

			GameObject start = new GameObject("GameStartup");
			start.AddComponent<TestSetup>();
			start.AddComponent<leash.core.lifecycle.LifeCycle>();
			GameStartup startup = start.AddComponent<GameStartup>();
			Set(startup, "m_MonobehaviorSubsystems", new[] { ui, user, swrve });
			Set(startup, "m_StartupPrefabber", startupPrefabber);
			Set(startup, "m_BuildIfNotFinal", buildIfNotFinal);
			Set(startup, "m_StartupCamera", startupCamera);
		}

		// Sets a serialized field, as the scene file would.
		public static void Set(object target, string field, object value)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (info != null)
				{
					info.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using GameServer;
using leash.core.subsystems;
using leash.game.systems;
using UnityEngine;

namespace Pets.Tests.User
{
	// Starts the subsystems a test needs the way the game does: GameStartup's own creator definitions, narrowed to
	// the asked-for interfaces and what they depend on, with the zUserManager subsystem on its GameObject; the game
	// server stand-in (the test run's one) answers the game.
	internal static class UserGame
	{
		public static GameServerStandIn Server { get { return TestEngine.Server; } }

		public static string ResourcesFile(string relative)
		{
			return Path.Combine(StandIn.ResourcesPath, relative);
		}

		// A fresh engine and a fresh player on a new device (or the same player's device and saved files when keepPlayer),
		// with the start scene's TestSetup, the host's prefabs and the shipped app config on the game server.
		public static void Reset(bool keepPlayer = false)
		{
			TestEngine.Fresh(keepPlayer);
			new AchievementTracker();	// the app's tracker starts uninitialized
			GameObject testSetup = new GameObject("TestSetup");
			testSetup.AddComponent<TestSetup>();
			UnityEngine.Object.DontDestroyOnLoad(testSetup);
			Host.Prefabs.Register();
			Host.Device.Install();	// the device answers the app's plug-in (its bundle version)
			TestEngine.Server.AppConfigJson = File.ReadAllText(ResourcesFile("Config/remoteconfig.json"));
		}

		// The whole game started as the host starts it (a new player on a new device), straight on the saga map (the test
		// set-up's start state), once its zone's nodes, Max and the map HUD are up. beforeMap runs once the start scene is up.
		// A startupLevel is a tester's start at that level (`-startuplevel N`: the levels before it won with a star each).
		public static SagaMap StartOnTheMap(Action beforeMap = null, int startupLevel = 0)
		{
			TestEngine.Fresh();
			if (startupLevel > 0)
			{
				TestEngine.CommandLine("-startuplevel", startupLevel.ToString());
			}
			Host.StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(Host.StartScene.kSceneName);
			StandIn.RunFrames(1);
			TestSetup.get.m_StartupStageIndex = leash.game.state.eStates.map;
			beforeMap?.Invoke();
			RunUntil(() => SagaMap.Get != null && SagaMap.Get.HasLoadedSection() && Relationship.Instance != null && MapHud.Get != null);
			// The shipped login promotion's credit, given on the first map visit, claimed, and its coins' doober gone.
			Puzzle.PuzzleBoard.WaitForButton(Puzzle.PuzzleBoard.kClaim);
			Host.Program.Play("press " + Puzzle.PuzzleBoard.kClaim);
			StandIn.RunFrames(10);
			RunUntil(() => UnityEngine.Object.FindObjectOfType<UIDoober>() == null);
			return SagaMap.Get;
		}

		// A player who has played Max's fetch before (its tutorial seen): past level 2, his daily ball does not hold up the map.
		public static void HasPlayedFetch()
		{
			RunUntil(() => zCurrentUser.instance != null);
			zCurrentUser.instance.setBool("HasSeenFetchFTUE", true);
		}

		// Changes the app config that the game server stand-in serves.
		public static void EditAppConfig(Action<Newtonsoft.Json.Linq.JObject> edit)
		{
			Newtonsoft.Json.Linq.JObject config = Newtonsoft.Json.Linq.JObject.Parse(Server.AppConfigJson);
			edit(config);
			Server.AppConfigJson = config.ToString();
		}

		// Writes a returning player's saved profile where zCurrentUser reads it.
		public static void SaveProfile(com.ea.pets.model.proto.PlayerStateDTO state)
		{
			using (FileStream file = File.Create(Path.Combine(Samite.PersistentDataPath, "playerstatedto.dat")))
			{
				new com.ea.pets.model.Serializer().Serialize(file, state);
			}
		}

		// Starts the subsystems of the given interfaces and their dependencies; true when all are up.
		public static bool Start(params Type[] interfaces)
		{
			List<ISubsystem> behaviours = new List<ISubsystem>();
			GameSystems.Instance.Shutdown();
			SubsystemContainer.CreatorDefinitions definitions = Narrow(GameStartupDefinitions(), interfaces, behaviours);
			StandIn.RunFrames(1);	// the scene's objects start before GameStartup initializes the subsystems
			InitializeResult result = InitializeResult.None;
			GameSystems.Instance.Initialize(definitions, behaviours, r => result = r);
			RunUntil(() => result != InitializeResult.None);
			return result == InitializeResult.Success;
		}

		// The object of a prefab carrying the component: Unity fills a prefab's serialized lists, the instance gets them.
		public static T Instance<T>() where T : Component
		{
			GameObject prefab = new GameObject(typeof(T).Name);
			prefab.SetActive(false);
			prefab.AddComponent<T>();
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			go.SetActive(true);
			return go.GetComponent<T>();
		}

		// An object of the app built from the host's prefab table (as zApplication builds "FriendFlixUser").
		public static GameObject App(string prefab)
		{
			GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefab));
			UnityEngine.Object.DontDestroyOnLoad(go);
			return go;
		}

		// What the app's start does for the achievements: the Google Play Games platform object and the tracker
		// (the container must hold IShutdownHook).
		public static GameMetaPlatform StartAchievements()
		{
			GameMetaPlatform platform = new GameObject("GameMetaPlatform").AddComponent<GameMetaPlatform>();
			platform.Setup();
			AchievementTracker.Instance.Initialize();
			return platform;
		}

		// Presses a debug menu action, or sets a debug menu switch, as the debug menu's buttons do.
		public static void DebugMenuItem(string path, bool value = true)
		{
			List<leash.core.debug.DebugMenuItem> items = new List<leash.core.debug.DebugMenuItem>();
			Dictionary<string, string> folders = new Dictionary<string, string>();
			DebugMenu.GetDebugMenuItems(path.Contains("/") ? path.Substring(0, path.LastIndexOf('/')) : string.Empty, ref items, ref folders);
			leash.core.debug.DebugMenuItem item = items.Find(i => i.Key == path);
			if (item.ValueType == leash.core.debug.DebugMenuItem.Type.Action)
			{
				item.UpdateActionValue();
			}
			else
			{
				item.UpdateBoolValue(value, true);
			}
		}

		// An internal type of the game, by name (the tests cannot name it).
		public static Type GameType(string fullName)
		{
			return typeof(GameStartup).Assembly.GetType(fullName, true);
		}

		public static T Get<T>() where T : class, ISubsystem
		{
			return GameSystems.Get<T>();
		}

		// Runs frames (letting the network answer) until the condition holds; fails after a few seconds.
		public static void RunUntil(Func<bool> condition)
		{
			TestEngine.RunUntil(condition, 10);
		}

		public static void RunSeconds(float seconds)
		{
			StandIn.RunFrames(Mathf.CeilToInt(seconds / StandIn.FrameStep));
		}

		private static SubsystemContainer.CreatorDefinitions GameStartupDefinitions()
		{
			MethodInfo make = typeof(GameStartup).GetMethod("MakeCreatorDefinitions", BindingFlags.Instance | BindingFlags.NonPublic);
			object startup = RuntimeHelpers.GetUninitializedObject(typeof(GameStartup));
			return (SubsystemContainer.CreatorDefinitions)make.Invoke(startup, null);
		}

		// GameStartup's definitions of the asked-for interfaces and of everything they depend on.
		private static SubsystemContainer.CreatorDefinitions Narrow(SubsystemContainer.CreatorDefinitions all, Type[] roots, List<ISubsystem> behaviours)
		{
			PropertyInfo creatorsProperty = typeof(SubsystemContainer.CreatorDefinitions).GetProperty("Creators", BindingFlags.Instance | BindingFlags.NonPublic);
			IDictionary creators = (IDictionary)creatorsProperty.GetValue(all);
			MethodInfo register = null;
			foreach (MethodInfo m in typeof(SubsystemContainer.CreatorDefinitions).GetMethods())
			{
				if (m.Name == "Register" && m.IsGenericMethodDefinition && m.GetParameters().Length == 1)
				{
					register = m;
				}
			}

			SubsystemContainer.CreatorDefinitions narrowed = new SubsystemContainer.CreatorDefinitions();
			HashSet<Type> done = new HashSet<Type>();
			Queue<Type> pending = new Queue<Type>(roots);
			while (pending.Count > 0)
			{
				Type type = pending.Dequeue();
				if (!done.Add(type))
				{
					continue;
				}

				IList list = (IList)creators[type];
				if (list == null)
				{
					throw new InvalidOperationException("GameStartup registers nothing for " + type.Name);
				}
				SubsystemContainer.Creator creator = (SubsystemContainer.Creator)list[0];
				register.MakeGenericMethod(type).Invoke(narrowed, new object[] { creator });

				ISubsystem sample = StartScene(type, behaviours) ?? creator();
				Type[] dependencies = sample != null ? sample.GetDependencies() : null;
				if (dependencies != null)
				{
					foreach (Type dependency in dependencies)
					{
						pending.Enqueue(dependency);
					}
				}
			}
			return narrowed;
		}

		// The start scene's GameObject that carries the subsystem of an interface GameStartup serves from the scene.
		private static ISubsystem StartScene(Type type, List<ISubsystem> behaviours)
		{
			Type component = null;
			if (type == typeof(leash.game.usermanager.IUserManager))
			{
				component = typeof(zUserManager);
			}
			else if (type == typeof(leash.core.swrve.ISwrve))
			{
				component = typeof(ZSwrve);
			}
			else if (type == typeof(leash.game.ui.IUIGlobal))
			{
				component = typeof(UIGlobal);
			}
			if (component == null)
			{
				return null;
			}

			GameObject go = new GameObject(component.Name);
			UnityEngine.Object.DontDestroyOnLoad(go);
			if (component == typeof(UIGlobal))
			{
				Host.Prefabs.BuildUIGlobal(go);
				// The reward (doober) prefab, as the host's start scene sets it: the map's and the chase's gifts fly one in.
				Host.StartScene.Set(go.GetComponent<UIGlobal>(), "m_RewardPrefab", Resources.Load<GameObject>("UI/Reward"));
			}
			else
			{
				go.AddComponent(component);
			}
			ISubsystem subsystem = (ISubsystem)go.GetComponent(component);
			behaviours.Add(subsystem);
			return subsystem;
		}
	}
}

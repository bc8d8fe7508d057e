using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using GameServer;
using leash.core.subsystems;
using leash.game.systems;
using UnityEngine;

namespace Pets.Tests.User
{
	// Starts the subsystems a test needs the way the game does: GameStartup's own creator definitions, narrowed to
	// the asked-for interfaces and what they depend on, with the zUserManager subsystem on its GameObject; the game
	// server stand-in answers the game, and the player's data lives in a folder of its own.
	internal static class UserGame
	{
		private static GameServerStandIn s_Server;
		private static string s_DataPath;

		public static GameServerStandIn Server { get { return s_Server; } }

		public static string DataPath { get { return s_DataPath; } }

		// The repository's Resources folder (this file is tests/User/UserGame.cs).
		public static string RepositoryResources([CallerFilePath] string thisFile = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "Resources"));
		}

		public static string ResourcesFile(string relative)
		{
			return Path.Combine(StandIn.ResourcesPath, relative);
		}

		// A fresh engine and a fresh player (or the same player's saved files when keepPlayer).
		public static void Reset(bool keepPlayer = false)
		{
			GameSystems.Instance.Shutdown();
			StandIn.Reset();
			Authentication.Logout();
			new AchievementTracker();	// the app's tracker starts uninitialized
			if (!keepPlayer || s_DataPath == null)
			{
				s_DataPath = Path.Combine(Path.GetTempPath(), "pets-user-tests", Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(s_DataPath);
			}
			StandIn.DataPath = s_DataPath;
			StandIn.ResourcesPath = RepositoryResources();
			Samite.Initialize();
			if (s_Server == null)
			{
				s_Server = GameServerStandIn.Start();
			}
			GameObject testSetup = new GameObject("TestSetup");
			testSetup.AddComponent<TestSetup>();
			UnityEngine.Object.DontDestroyOnLoad(testSetup);
			StandIn.RegisterPrefab("Main Camera", g => g.AddComponent<Camera>());
			s_Server.AppConfigJson = File.ReadAllText(ResourcesFile("Config/remoteconfig.json"));
			Pets.Tests.Net.NetTestServer.PointGameAt(s_Server);
		}

		// Changes the app config that the game server stand-in serves.
		public static void EditAppConfig(Action<Newtonsoft.Json.Linq.JObject> edit)
		{
			Newtonsoft.Json.Linq.JObject config = Newtonsoft.Json.Linq.JObject.Parse(s_Server.AppConfigJson);
			edit(config);
			s_Server.AppConfigJson = config.ToString();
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
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!condition())
			{
				if (DateTime.UtcNow > end)
				{
					throw new TimeoutException("The condition did not come true");
				}
				StandIn.RunFrames(1);
				Thread.Sleep(1);
			}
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
			ISubsystem subsystem = (ISubsystem)go.AddComponent(component);
			if (subsystem is UIGlobal)
			{
				SetUpUIGlobal((UIGlobal)subsystem);
			}
			behaviours.Add(subsystem);
			return subsystem;
		}

		// The serialized fields that UIGlobal's start reads: its HUD canvas, splash screen and the debug HUD prefab.
		private static void SetUpUIGlobal(UIGlobal ui)
		{
			GameObject canvas = new GameObject("HUDCanvas");
			canvas.transform.SetParent(ui.transform, false);
			GameObject splash = new GameObject("SplashScreen");
			splash.AddComponent<LoadingScreen>();
			splash.transform.SetParent(canvas.transform, false);
			StandIn.RegisterPrefab("UI/DebugHUD", g => { });
			DialogAndTypePair debugHud = new DialogAndTypePair();
			debugHud.DialogType = leash.game.ui.UIDialogType.DebugHUD;
			debugHud.DialogName = "Assets/Resources/UI/DebugHUD.prefab";

			foreach (string parent in new[] { "m_DialogParent", "m_StackedDialogParent", "m_AboveLoadingScreenParent", "m_CloseSurface" })
			{
				GameObject go = new GameObject(parent);
				go.transform.SetParent(canvas.transform, false);
				go.AddComponent<Animator>();
				go.AddComponent<leash.game.ui.UIDialogAnimParent>();
				SetField(ui, parent, go);
			}
			SetField(ui, "m_HUDCanvas", canvas.AddComponent<Canvas>());
			SetField(ui, "m_SplashScreen", splash);
			SetField(ui, "m_AllUIPopupsAndScreens", new DialogAndTypePair[] { debugHud });
		}

		private static void SetField(object target, string name, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field != null)
				{
					field.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}
	}
}

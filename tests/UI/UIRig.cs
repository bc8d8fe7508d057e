using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Assets.Pets.Scripts;
using leash.core.swrve;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.systems;
using leash.game.ui;
using leash.game.usermanager;
using UnityEngine;
using UnityEngine.UI;

namespace Pets.Tests.UI
{
	// The UI root as the host's prefab table builds it (UIGlobal and the serialized fields its start reads, the popup
	// parents, the prefabs of the dialogs), started through GameSystems as GameStartup starts it.
	internal static class UIRig
	{
		public static readonly List<ZGameEvent> Raised = new List<ZGameEvent>();

		public static UIGlobal Global { get; private set; }
		public static GameObject DialogParent { get; private set; }

		// A fresh engine and player; the UI root, started before the subsystems as in the start scene; then GameStartup's
		// definitions of IUIGlobal and of the asked-for interfaces, with what they depend on.
		public static UIGlobal Start(params Type[] interfaces)
		{
			Reset();
			StandIn.RegisterPrefab("UI/Reward", Host.Prefabs.Table["UI/Reward"]);
			StandIn.RegisterPrefab("UIRoot", BuildRoot);
			foreach (KeyValuePair<UIDialogType, Action<GameObject>> dialog in Dialogs)
			{
				Action<GameObject> build = dialog.Value;
				StandIn.RegisterPrefab("UI/" + dialog.Key, go =>
				{
					build(go);
					// Serialized arrays of engine objects are empty, not null, in Unity's prefabs.
					foreach (UILeashDialog leashDialog in go.GetComponentsInChildren<UILeashDialog>(true))
					{
						leashDialog.m_AnimatedButtons = new Animator[0];
						leashDialog.m_PostAnimActivate = new GameObject[0];
					}
				});
			}

			GameObject root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UIRoot"));
			UnityEngine.Object.DontDestroyOnLoad(root);
			Global = root.GetComponent<UIGlobal>();
			DialogParent = root.transform.Find("DialogParent").gameObject;

			// The start scene's GameStartup (whose camera the first wipe destroys), kept asleep: the rig starts the subsystems.
			GameObject scene = new GameObject("StartScene");
			scene.SetActive(false);
			GameObject startup = new GameObject("GameStartup");
			startup.transform.SetParent(scene.transform, false);
			startup.AddComponent<GameStartup>();
			StandIn.RunFrames(1);

			List<Type> roots = new List<Type>(interfaces);
			roots.Add(typeof(IUIGlobal));
			roots.Add(typeof(IAudioManager));
			List<ISubsystem> behaviours = new List<ISubsystem>(root.GetComponents<ISubsystem>());
			InitializeResult result = InitializeResult.None;
			GameSystems.Instance.Initialize(Narrow(roots, behaviours), behaviours, r => result = r);
			Pets.Tests.User.UserGame.RunUntil(() => result != InitializeResult.None);
			if (result != InitializeResult.Success)
			{
				throw new InvalidOperationException("The subsystems did not start: " + result);
			}
			return Global;
		}

		// A fresh engine, device and player, as the other suites start (TestEngine.Fresh, through the user suite's start).
		public static void Reset()
		{
			Pets.Tests.User.UserGame.Reset();
			Raised.Clear();
		}

		// Records each event of type T that is raised from now on.
		public static void Record<T>() where T : ZGameEvent
		{
			ZEventSystem.AddListener<T>(e => Raised.Add(e));
		}

		// What the popup parent's clip calls when it ends: the dialog in or out.
		public static void EndParentAnimation(bool bIn, string sParent = "DialogParent")
		{
			UIDialogAnimParent parent = Global.transform.Find(sParent).GetComponent<UIDialogAnimParent>();
			if (bIn)
			{
				parent.OnAnimationInComplete();
			}
			else
			{
				parent.OnAnimationOutComplete();
			}
		}

		public static string Text(GameObject go, string sChild)
		{
			return go.transform.Find(sChild).GetComponent<TMPro_LocalizedLabel>().text;
		}

		// GameStartup's creator definitions of the roots and of everything they depend on; the scene's subsystem
		// components (zUserManager, ZSwrve) on GameObjects of their own.
		private static SubsystemContainer.CreatorDefinitions Narrow(List<Type> roots, List<ISubsystem> behaviours)
		{
			object startup = RuntimeHelpers.GetUninitializedObject(typeof(GameStartup));
			SubsystemContainer.CreatorDefinitions all = (SubsystemContainer.CreatorDefinitions)typeof(GameStartup)
				.GetMethod("MakeCreatorDefinitions", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(startup, null);
			IDictionary creators = (IDictionary)typeof(SubsystemContainer.CreatorDefinitions)
				.GetProperty("Creators", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(all);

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
				SubsystemContainer.Creator creator = (SubsystemContainer.Creator)((IList)creators[type])[0];
				typeof(UIRig).GetMethod("Register", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type).Invoke(null, new object[] { narrowed, creator });

				ISubsystem sample = SceneSubsystem(type, behaviours) ?? creator();
				foreach (Type dependency in sample.GetDependencies() ?? new Type[0])
				{
					pending.Enqueue(dependency);
				}
			}
			return narrowed;
		}

		private static void Register<T>(SubsystemContainer.CreatorDefinitions definitions, SubsystemContainer.Creator creator) where T : class, ISubsystem
		{
			definitions.Register<T>(creator);
		}

		private static ISubsystem SceneSubsystem(Type type, List<ISubsystem> behaviours)
		{
			Type component = type == typeof(IUserManager) ? typeof(zUserManager) : (type == typeof(ISwrve) ? typeof(ZSwrve) : null);
			if (type == typeof(IUIGlobal))
			{
				return Global;
			}
			if (component == null)
			{
				return null;
			}
			GameObject go = new GameObject(component.Name);
			UnityEngine.Object.DontDestroyOnLoad(go);
			ISubsystem subsystem = (ISubsystem)go.AddComponent(component);
			behaviours.Add(subsystem);
			return subsystem;
		}

		public static void Set(object target, string sField, object value) => Host.StartScene.Set(target, sField, value);

		// The prefabs of UIGlobal.m_AllUIPopupsAndScreens, by dialog type: the host's.
		private static Dictionary<UIDialogType, Action<GameObject>> Dialogs => Host.Prefabs.Dialogs;

		private static void BuildRoot(GameObject go)
		{
			go.AddComponent<UIButtonZ>().m_ClickCommand = "backbutton";
			UIGlobal global = go.AddComponent<UIGlobal>();
			Set(global, "m_DialogParent", PopupParent(go, "DialogParent"));
			Set(global, "m_StackedDialogParent", PopupParent(go, "StackedDialogParent"));
			Set(global, "m_AboveLoadingScreenParent", PopupParent(go, "AboveLoadingScreenParent"));
			Set(global, "m_CloseSurface", Child(go, "CloseSurface"));
			Set(global, "m_HUDCanvas", Child(go, "HUDCanvas").AddComponent<Canvas>());
			Set(global, "m_RewardPrefab", Resources.Load<GameObject>("UI/Reward"));

			GameObject splash = Child(go, "Splash");
			splash.AddComponent<LoadingScreen>().ChildRoot = Child(splash, "ChildRoot");
			Set(global, "m_SplashScreen", splash);

			List<DialogAndTypePair> pairs = new List<DialogAndTypePair>();
			foreach (UIDialogType type in Dialogs.Keys)
			{
				pairs.Add(new DialogAndTypePair { DialogType = type, DialogName = "Assets/Resources/UI/" + type + ".prefab" });
			}
			Set(global, "m_AllUIPopupsAndScreens", pairs.ToArray());
		}

		private static GameObject PopupParent(GameObject root, string sName)
		{
			GameObject parent = Child(root, sName);
			parent.AddComponent<Animator>().StandInState = "Inactive";
			parent.AddComponent<UIDialogAnimParent>();
			return parent;
		}

		private static GameObject Child(GameObject parent, string sName) => Host.Prefabs.Child(parent, sName);

		private static TMPro_LocalizedLabel Label(GameObject parent, string sName) => Host.Prefabs.Label(parent, sName);
	}
}

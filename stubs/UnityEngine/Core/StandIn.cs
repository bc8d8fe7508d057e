// The stand-in's own host and test API (not Unity's): paths, the frame loop, prefabs and scenes built in code.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class StandIn
	{
		private static string s_DataPath;
		private static string s_ResourcesPath;
		private static readonly Dictionary<string, Action<GameObject>> s_PrefabBuilders = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

		// Time.deltaTime of each frame.
		public static float FrameStep { get; set; } = 1f / 30f;

		// Root of Application.persistentDataPath, temporaryCachePath, dataPath and streamingAssetsPath.
		public static string DataPath
		{
			get
			{
				if (s_DataPath == null)
				{
					s_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "standin-data");
				}
				return s_DataPath;
			}
			set { s_DataPath = value; }
		}

		// The folder Resources.Load reads: by default the first "Resources" found upward from the working directory.
		public static string ResourcesPath
		{
			get
			{
				if (s_ResourcesPath == null)
				{
					for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
					{
						string candidate = Path.Combine(d.FullName, "Resources");
						if (Directory.Exists(candidate))
						{
							s_ResourcesPath = candidate;
							break;
						}
					}
					if (s_ResourcesPath == null)
					{
						s_ResourcesPath = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
					}
				}
				return s_ResourcesPath;
			}
			set { s_ResourcesPath = value; }
		}

		// True once the game has called Application.Quit.
		public static bool QuitRequested
		{
			get { return Application.s_QuitRequested; }
		}

		// The URLs given to Application.OpenURL, in order.
		public static IList<string> OpenedUrls
		{
			get { return Application.s_OpenedUrls; }
		}

		public static void RunFrames(int n)
		{
			Application.s_MainThread = System.Threading.Thread.CurrentThread;
			for (int i = 0; i < n; i++)
			{
				PlayerLoop.RunFrame();
			}
		}

		// Sends OnApplicationPause(paused) to the active MonoBehaviours, as a device does when the app goes to the background.
		public static void SetPaused(bool paused)
		{
			PlayerLoop.SendToAll("OnApplicationPause", paused);
		}

		// Sends OnApplicationFocus(focused) to the active MonoBehaviours.
		public static void SetFocus(bool focused)
		{
			Application.isFocused = focused;
			PlayerLoop.SendToAll("OnApplicationFocus", focused);
		}

		public static void Reset()
		{
			PlayerLoop.Reset();
			foreach (GameObject prefab in s_Prefabs.Values)
			{
				Object.DestroyImmediate(prefab);
			}
			s_Prefabs.Clear();
			Resources.ClearCache();
			SceneManager.Reset();
			Time.Reset();
			Application.s_QuitRequested = false;
			Application.s_OpenedUrls.Clear();
			Application.isFocused = true;
			PlayerPrefs.Forget();
			Random.Reset();
		}

		public static void RegisterPrefab(string resourcesPath, Action<GameObject> build)
		{
			string key = NormalizePath(resourcesPath);
			s_PrefabBuilders[key] = build;
			s_Prefabs.Remove(key);
		}

		public static void RegisterScene(string name, Action build)
		{
			SceneManager.Register(name, build);
		}

		internal static string NormalizePath(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			return path;
		}

		// The prefab asset registered under the path (built once, not in the scene), or null.
		internal static GameObject GetPrefab(string resourcesPath)
		{
			string key = NormalizePath(resourcesPath);
			GameObject prefab;
			if (s_Prefabs.TryGetValue(key, out prefab) && prefab != null)
			{
				return prefab;
			}
			Action<GameObject> build;
			if (!s_PrefabBuilders.TryGetValue(key, out build))
			{
				return null;
			}
			PlayerLoop.BeginAsset();
			try
			{
				int slash = key.LastIndexOf('/');
				prefab = new GameObject(slash < 0 ? key : key.Substring(slash + 1));
				build(prefab);
				foreach (Component c in prefab.GetComponentsInChildren<Component>(true))
				{
					Cloner.FillNulls(c);
				}
			}
			finally
			{
				PlayerLoop.EndAsset();
			}
			s_Prefabs[key] = prefab;
			return prefab;
		}

		internal static IEnumerable<string> PrefabPaths()
		{
			return s_PrefabBuilders.Keys;
		}
	}
}

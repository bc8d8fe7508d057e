// Stand-in for Unity's UnityEngine.SceneManagement (scenes are builders registered through StandIn.RegisterScene).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal string m_Name;
		internal int m_BuildIndex;
		internal bool m_Valid;

		public string name
		{
			get { return m_Name; }
		}

		public int buildIndex
		{
			get { return m_Valid ? m_BuildIndex : -1; }
		}

		public bool isLoaded
		{
			get { return m_Valid; }
		}

		public bool IsValid()
		{
			return m_Valid;
		}

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in PlayerLoop.SceneObjects())
			{
				if (go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad)
				{
					roots.Add(go);
				}
			}
			return roots.ToArray();
		}

		public override bool Equals(object other)
		{
			return other is Scene && ((Scene)other).m_Name == m_Name && ((Scene)other).m_Valid == m_Valid;
		}

		public override int GetHashCode()
		{
			return m_Name == null ? 0 : m_Name.GetHashCode();
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return !a.Equals(b);
		}
	}

	public static class SceneManager
	{
		private sealed class Pending
		{
			public string Name;
			public LoadSceneMode Mode;
			public AsyncOperation Operation;
		}

		private static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
		private static readonly List<Pending> s_Pending = new List<Pending>();
		private static Scene s_Active;

		public static int sceneCount
		{
			get { return s_Active.m_Valid ? 1 : 0; }
		}

		public static int sceneCountInBuildSettings
		{
			get { return s_Scenes.Count; }
		}

		internal static void Register(string name, Action build)
		{
			int index = s_Scenes.FindIndex(p => p.Key == name);
			if (index >= 0)
			{
				s_Scenes[index] = new KeyValuePair<string, Action>(name, build);
			}
			else
			{
				s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
			}
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			s_Active = default(Scene);
		}

		public static Scene GetActiveScene()
		{
			return s_Active;
		}

		public static Scene GetSceneByName(string name)
		{
			return s_Active.m_Name == name ? s_Active : default(Scene);
		}

		private static string NameOf(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Scenes.Count)
			{
				throw new ArgumentException("Scene with build index " + sceneBuildIndex + " is not registered.");
			}
			return s_Scenes[sceneBuildIndex].Key;
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Queue(sceneName, mode, null);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			LoadScene(NameOf(sceneBuildIndex), mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Queue(sceneName, mode, op);
			return op;
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			return LoadSceneAsync(NameOf(sceneBuildIndex), mode);
		}

		private static void Queue(string sceneName, LoadSceneMode mode, AsyncOperation op)
		{
			Pending p = new Pending();
			p.Name = sceneName;
			p.Mode = mode;
			p.Operation = op;
			s_Pending.Add(p);
		}

		// Loads the scenes asked for since the last frame (a load happens at the start of the next frame, as in Unity).
		internal static void ProcessPending()
		{
			while (s_Pending.Count > 0)
			{
				Pending p = s_Pending[0];
				if (p.Operation != null && !p.Operation.allowSceneActivation)
				{
					p.Operation.m_Progress = 0.9f;
					return;
				}
				s_Pending.RemoveAt(0);
				Load(p.Name, p.Mode);
				if (p.Operation != null)
				{
					p.Operation.Complete();
				}
			}
		}

		private static void Load(string name, LoadSceneMode mode)
		{
			int index = s_Scenes.FindIndex(p => p.Key == name);
			if (mode == LoadSceneMode.Single)
			{
				PlayerLoop.DestroyAll(true);
				Time.LevelLoaded();
			}
			Scene scene = new Scene();
			scene.m_Name = name;
			scene.m_BuildIndex = index;
			scene.m_Valid = true;
			if (mode == LoadSceneMode.Single || !s_Active.m_Valid)
			{
				s_Active = scene;
			}
			if (index >= 0 && s_Scenes[index].Value != null)
			{
				PlayerLoop.BuildDeferred(s_Scenes[index].Value);
			}
		}
	}
}

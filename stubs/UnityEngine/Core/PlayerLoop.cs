// Stand-in for Unity's player loop: object registry, component lifecycle messages, the frame, destruction (not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class PlayerLoop
	{
		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		private static GameObject s_ConstructingFor;
		private static int s_BuildingAsset;
		private static bool s_InFrame;
		private static List<GameObject> s_Deferred;

		internal static GameObject ConstructingFor
		{
			get { return s_ConstructingFor; }
		}

		internal static bool BuildingAsset
		{
			get { return s_BuildingAsset > 0; }
		}

		internal static bool InFrame
		{
			get { return s_InFrame; }
		}

		internal static void BeginAsset()
		{
			s_BuildingAsset++;
		}

		internal static void EndAsset()
		{
			s_BuildingAsset--;
		}

		internal static List<GameObject> SceneObjects()
		{
			return new List<GameObject>(s_Objects);
		}

		internal static void RegisterGameObject(GameObject go)
		{
			s_Objects.Add(go);
			if (s_Deferred != null)
			{
				s_Deferred.Add(go);
			}
		}

		// Builds objects as a scene load does: their serialized fields are set before any of them wakes; then
		// Awake and OnEnable run for every active object built.
		internal static void BuildDeferred(Action build)
		{
			List<GameObject> outer = s_Deferred;
			List<GameObject> built = new List<GameObject>();
			s_Deferred = built;
			try
			{
				build();
			}
			finally
			{
				s_Deferred = outer;
			}
			foreach (GameObject go in built)
			{
				foreach (Component c in go.m_Components)
				{
					Cloner.FillNulls(c);
				}
			}
			if (outer != null)
			{
				outer.AddRange(built);
				return;
			}
			foreach (GameObject go in built)
			{
				if (!go.m_Destroyed && go.activeInHierarchy)
				{
					ActivateTree(go);
				}
			}
		}

		internal static IEnumerable<Type> SafeTypes(Assembly a)
		{
			try
			{
				return a.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				List<Type> list = new List<Type>();
				foreach (Type t in e.Types)
				{
					if (t != null)
					{
						list.Add(t);
					}
				}
				return list;
			}
		}

		// Components

		internal static Component Construct(Type type, GameObject go)
		{
			GameObject previous = s_ConstructingFor;
			s_ConstructingFor = go;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				c.m_GameObject = go;
				return c;
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
			finally
			{
				s_ConstructingFor = previous;
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (Object.IsNullOrDestroyed(go) || type == null)
			{
				return null;
			}
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(go.m_Transform))
				{
					return go.m_Transform;
				}
				return ReplaceTransform(go, type);
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && go.GetComponent(t) == null)
					{
						AddComponent(go, t);
					}
				}
			}
			Component c = Construct(type, go);
			go.m_Components.Add(c);
			ComponentAdded(c);
			return c;
		}

		// Puts a tree built off-scene (an Instantiate copy) into the scene and wakes it, as Instantiate does.
		internal static void AdoptIntoScene(GameObject root)
		{
			Adopt(root);
			if (root.activeInHierarchy && s_Deferred == null)
			{
				ActivateTree(root);
			}
		}

		private static void Adopt(GameObject go)
		{
			go.m_InScene = true;
			RegisterGameObject(go);
			foreach (Component c in go.m_Components)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_InLoop)
				{
					mb.m_InLoop = true;
					s_Behaviours.Add(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children)
			{
				Adopt(child.m_GameObject);
			}
		}

		private static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.m_Transform;
			Transform t = (Transform)Construct(type, go);
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			t.m_Children.AddRange(old.m_Children);
			foreach (Transform child in t.m_Children)
			{
				child.m_Parent = t;
			}
			if (old.m_Parent != null)
			{
				int index = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[index] = t;
			}
			go.m_Components[go.m_Components.IndexOf(old)] = t;
			go.m_Transform = t;
			old.m_Children.Clear();
			old.m_Destroyed = true;
			return t;
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			GameObject go = c.m_GameObject;
			if (mb == null || !go.m_InScene)
			{
				return;
			}
			mb.m_InLoop = true;
			s_Behaviours.Add(mb);
			if (go.activeInHierarchy && s_Deferred == null)
			{
				Activate(mb);
			}
		}

		private static void Activate(MonoBehaviour mb)
		{
			if (!mb.m_Awoken && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_Awoken = true;
				CallMessage(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_EnableCalled = true;
				CallMessage(mb, "OnEnable");
			}
		}

		private static void Deactivate(MonoBehaviour mb)
		{
			if (mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				CallMessage(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_InLoop || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy || (s_Deferred != null && !mb.m_Awoken))
			{
				return;
			}
			if (mb.m_Enabled)
			{
				Activate(mb);
			}
			else
			{
				Deactivate(mb);
			}
		}

		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			if (!go.m_InScene || (s_Deferred != null && s_Deferred.Contains(go)))
			{
				return;
			}
			if (active)
			{
				ActivateTree(go);
			}
			else
			{
				DeactivateTree(go);
			}
		}

		private static void ActivateTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_InLoop)
				{
					Activate(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
				{
					ActivateTree(child.m_GameObject);
				}
			}
		}

		private static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					Deactivate(mb);
					Coroutines.StopAll(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf)
				{
					DeactivateTree(child.m_GameObject);
				}
			}
		}

		// Messages

		private static MethodInfo FindMethod(Type type, string name, int maxParams)
		{
			(Type, string, int) key = (type, name, maxParams);
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= maxParams)
					{
						if (found == null || m.GetParameters().Length == maxParams)
						{
							found = m;
						}
					}
				}
			}
			s_Methods[key] = found;
			return found;
		}

		internal static bool HasMessage(Object target, string name)
		{
			return FindMethod(target.GetType(), name, 0) != null;
		}

		// Calls a parameterless message on the target if it declares one; exceptions are logged, as Unity does.
		internal static object CallMessage(Object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 0);
			if (m == null)
			{
				return null;
			}
			return Invoke(m, target, Array.Empty<object>());
		}

		internal static object CallMethod(Object target, string name, object value, bool withValue)
		{
			MethodInfo m = FindMethod(target.GetType(), name, withValue ? 1 : 0);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
				return null;
			}
			return Invoke(m, target, m.GetParameters().Length == 1 ? new object[] { value } : Array.Empty<object>());
		}

		internal static bool SendMessageTo(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
				{
					continue;
				}
				MethodInfo m = FindMethod(mb.GetType(), name, 1);
				if (m != null)
				{
					received = true;
					Invoke(m, mb, m.GetParameters().Length == 1 ? new object[] { value } : Array.Empty<object>());
				}
			}
			return received;
		}

		// An animation event: its function called on each MonoBehaviour of the GameObject that has it, with the event's parameter
		// of the type it takes; a coroutine function is started, as Unity does.
		internal static bool SendAnimationEvent(GameObject go, AnimationEvent e)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				MethodInfo m = mb == null || mb.m_Destroyed ? null : FindMethod(mb.GetType(), e.functionName, 1);
				if (m == null)
				{
					continue;
				}
				received = true;
				object[] args = Array.Empty<object>();
				if (m.GetParameters().Length == 1)
				{
					Type t = m.GetParameters()[0].ParameterType;
					args = new object[] { t == typeof(string) ? e.stringParameter : t == typeof(float) ? e.floatParameter : t == typeof(int) ? (object)e.intParameter : e };
				}
				IEnumerator routine = Invoke(m, mb, args) as IEnumerator;
				if (routine != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
				{
					Coroutines.Start(mb, routine, e.functionName);
				}
			}
			return received;
		}

		private static object Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e, target as Object);
				return null;
			}
		}

		internal static void SendToAll(string name, object value)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.isActiveAndEnabled)
				{
					MethodInfo m = FindMethod(mb.GetType(), name, 1);
					if (m != null)
					{
						Invoke(m, mb, m.GetParameters().Length == 1 ? new object[] { value } : Array.Empty<object>());
					}
				}
			}
		}

		// The frame

		internal static void RunFrame()
		{
			s_InFrame = true;
			try
			{
				Time.Advance(StandIn.FrameStep);
				SceneManagement.SceneManager.ProcessPending();
				RunStarts();
				RunMessage("FixedUpdate");
				Coroutines.Resume(Coroutines.Wait.FixedUpdate);
				RunStarts();
				RunMessage("Update");
				Invoker.Run();
				Coroutines.Resume(Coroutines.Wait.NextFrame);
				Animator.UpdateAll();
				RunStarts();
				RunMessage("LateUpdate");
				Coroutines.Resume(Coroutines.Wait.EndOfFrame);
				ProcessDestroys();
			}
			finally
			{
				s_InFrame = false;
			}
		}

		private static void RunStarts()
		{
			for (int i = 0; i < s_Behaviours.Count; i++)
			{
				MonoBehaviour mb = s_Behaviours[i];
				if (!mb.m_Started && mb.m_Awoken && !mb.m_Destroyed && mb.isActiveAndEnabled)
				{
					mb.m_Started = true;
					IEnumerator routine = CallMessage(mb, "Start") as IEnumerator;
					if (routine != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
					{
						Coroutines.Start(mb, routine, "Start");
					}
				}
			}
		}

		private static void RunMessage(string name)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled)
				{
					CallMessage(mb, name);
				}
			}
		}

		// Destruction

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			obj.m_DestroyPending = true;
			s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		private static void ProcessDestroys()
		{
			KeyValuePair<Object, float>[] pending = s_PendingDestroy.ToArray();
			foreach (KeyValuePair<Object, float> p in pending)
			{
				if (p.Value <= Time.time)
				{
					s_PendingDestroy.Remove(p);
					DestroyNow(p.Key);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null)
			{
				if (go.activeInHierarchy)
				{
					DeactivateTree(go);
				}
				DestroyTree(go);
				Transform parent = go.m_Transform.m_Parent;
				if (parent != null)
				{
					parent.m_Children.Remove(go.m_Transform);
					go.m_Transform.m_Parent = null;
				}
			}
			else if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (c != null)
			{
				DestroyComponent(c);
				c.m_GameObject.m_Components.Remove(c);
			}
			else
			{
				if (obj is ScriptableObject)
				{
					CallMessage(obj, "OnDisable");
					CallMessage(obj, "OnDestroy");
				}
				obj.m_Destroyed = true;
				obj.OnStandInDestroy();
			}
		}

		private static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Deactivate(mb);
				if (mb.m_Awoken)
				{
					CallMessage(mb, "OnDestroy");
				}
				Coroutines.StopAll(mb);
				Invoker.Cancel(mb, null);
				if (mb.m_InLoop)
				{
					s_Behaviours.Remove(mb);
					mb.m_InLoop = false;
				}
			}
			c.m_Destroyed = true;
			c.OnStandInDestroy();
		}

		private static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is Transform))
				{
					DestroyComponent(c);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				DestroyTree(child.m_GameObject);
			}
			go.m_Transform.m_Destroyed = true;
			go.m_Destroyed = true;
			s_Objects.Remove(go);
		}

		// Queries

		internal static GameObject FindGameObject(string name)
		{
			if (name == null)
			{
				return null;
			}
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				string rest = slash < 0 ? null : path.Substring(slash + 1);
				foreach (GameObject go in s_Objects)
				{
					if (go.m_Transform.m_Parent == null && go.name == rootName && go.activeInHierarchy)
					{
						Transform t = rest == null ? go.m_Transform : go.m_Transform.Find(rest);
						if (t != null && t.m_GameObject.activeInHierarchy)
						{
							return t.m_GameObject;
						}
					}
				}
				return null;
			}
			foreach (GameObject go in s_Objects)
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		internal static List<Object> FindObjects(Type type, bool includeInactive)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in s_Objects)
			{
				if (!includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			return found;
		}

		// Reset and scene unload

		internal static void DestroyAll(bool keepDontDestroyOnLoad)
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !(keepDontDestroyOnLoad && go.m_DontDestroyOnLoad))
				{
					DestroyNow(go);
				}
			}
		}

		internal static void Reset()
		{
			DestroyAll(false);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_PendingDestroy.Clear();
			Coroutines.Clear();
			Invoker.Clear();
			Animator.ResetAll();
			s_BuildingAsset = 0;
			s_ConstructingFor = null;
			s_Deferred = null;
		}
	}
}

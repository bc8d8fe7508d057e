// Stand-in for Unity's Object.Instantiate copy: a GameObject tree and its components' serialized fields, inner references remapped (not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNullOrDestroyed(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject;
			if (sourceGo == null && original is Component)
			{
				sourceGo = ((Component)original).gameObject;
			}
			if (sourceGo == null)
			{
				return CloneAsset(original);
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			bool intoScene = !PlayerLoop.BuildingAsset;
			GameObject root;
			PlayerLoop.BeginAsset();
			try
			{
				root = CloneTree(sourceGo, map);
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				{
					if (pair.Key is Component)
					{
						CopyFields(pair.Key, pair.Value, map);
						FillNulls(pair.Value);
					}
				}
				root.name = sourceGo.name + "(Clone)";
				Transform rt = root.m_Transform;
				Transform st = sourceGo.m_Transform;
				if (position.HasValue)
				{
					rt.SetParent(parent, false);
					rt.position = position.Value;
					rt.rotation = rotation.Value;
				}
				else if (parent != null && !worldSpace)
				{
					rt.SetParent(parent, false);
				}
				else
				{
					rt.m_LocalPosition = st.position;
					rt.m_LocalRotation = st.rotation;
					if (parent != null)
					{
						rt.SetParent(parent, true);
					}
				}
			}
			finally
			{
				PlayerLoop.EndAsset();
			}
			if (intoScene && (parent == null || parent.m_GameObject.m_InScene))
			{
				PlayerLoop.AdoptIntoScene(root);
			}
			return (Object)map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			map[source] = go;
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			foreach (Component c in source.m_Components)
			{
				Component copy;
				if (c is Transform)
				{
					Transform t = (Transform)go.AddComponent(c.GetType());
					Transform s = (Transform)c;
					t.m_LocalPosition = s.m_LocalPosition;
					t.m_LocalRotation = s.m_LocalRotation;
					t.m_LocalScale = s.m_LocalScale;
					copy = t;
				}
				else
				{
					copy = PlayerLoop.Construct(c.GetType(), go);
					go.m_Components.Add(copy);
					PlayerLoop.ComponentAdded(copy);
					Behaviour b = c as Behaviour;
					if (b != null)
					{
						((Behaviour)copy).m_Enabled = b.m_Enabled;
					}
				}
				map[c] = copy;
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				GameObject childCopy = CloneTree(child.m_GameObject, map);
				childCopy.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(childCopy.m_Transform);
			}
			return go;
		}

		private static Object CloneAsset(Object original)
		{
			Object copy = original.ShallowCopy();
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			map[original] = copy;
			CopyFields(original, copy, map);
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject)
			{
				PlayerLoop.CallMessage(copy, "Awake");
				PlayerLoop.CallMessage(copy, "OnEnable");
			}
			return copy;
		}

		private static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		private static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		// The fields Instantiate copies: Unity's serialized fields for the game's types; every storable field of the engine's own types.
		private static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] fields;
			if (s_Fields.TryGetValue(type, out fields))
			{
				return fields;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || (f.IsInitOnly && !engine))
					{
						continue;
					}
					if (!engine && !f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
					{
						continue;
					}
					if (f.IsInitOnly)
					{
						continue;
					}
					if (!IsStorable(f.FieldType, 0) && !(engine && IsDictionary(f.FieldType)))
					{
						continue;
					}
					list.Add(f);
				}
			}
			fields = list.ToArray();
			s_Fields[type] = fields;
			return fields;
		}

		internal static FieldInfo[] SerializedFields(Type type)
		{
			return FieldsOf(type);
		}

		private static bool IsDictionary(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>);
		}

		internal static bool IsStorable(Type t, int depth)
		{
			if (depth > 3)
			{
				return false;
			}
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
			{
				return true;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer || t == typeof(object))
			{
				return false;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsStorable(t.GetElementType(), depth + 1);
			}
			if (t.IsGenericType)
			{
				return t.GetGenericTypeDefinition() == typeof(List<>) && IsStorable(t.GetGenericArguments()[0], depth + 1);
			}
			if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
			{
				return false;
			}
			if (IsEngineType(t))
			{
				return !t.IsAbstract;
			}
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;
		}

		// As Unity's serializer leaves them: a serialized string, array, list or [Serializable] class field of the game's
		// types is never null in a loaded or instantiated object (references to UnityEngine.Object stay null).
		internal static void FillNulls(object target)
		{
			FillNulls(target, new List<Type>());
		}

		private static void FillNulls(object target, List<Type> path)
		{
			if (path.Count > 7)
			{
				return;
			}
			path.Add(target.GetType());
			foreach (FieldInfo f in FieldsOf(target.GetType()))
			{
				if (IsEngineType(f.DeclaringType))
				{
					continue;
				}
				Type t = f.FieldType;
				object value = f.GetValue(target);
				if (value == null)
				{
					value = NewEmpty(t, path);
					if (value != null)
					{
						f.SetValue(target, value);
					}
				}
				else if (!t.IsValueType && !(value is string) && !(value is Object) && !(value is IList) && !IsEngineType(value.GetType()))
				{
					FillNulls(value, path);
				}
			}
			path.RemoveAt(path.Count - 1);
		}

		private static object NewEmpty(Type t, List<Type> path)
		{
			if (t == typeof(string))
			{
				return "";
			}
			if (typeof(Object).IsAssignableFrom(t) || t.IsValueType || IsEngineType(t))
			{
				return null;
			}
			if (t.IsArray)
			{
				return Array.CreateInstance(t.GetElementType(), 0);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(t);
			}
			if (path.Contains(t) || !IsStorable(t, 0))
			{
				return null;
			}
			object instance;
			try
			{
				instance = Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				instance = RuntimeHelpers.GetUninitializedObject(t);
			}
			FillNulls(instance, path);
			return instance;
		}

		private static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in FieldsOf(source.GetType()))
			{
				f.SetValue(target, CloneValue(f.GetValue(source), map));
			}
		}

		private static object CloneValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
			{
				return null;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
			{
				return value;
			}
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (t.IsValueType)
			{
				if (IsEngineType(t))
				{
					return value;
				}
				object boxed = RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(value, boxed, map);
				return boxed;
			}
			object existing;
			if (map.TryGetValue(value, out existing))
			{
				return existing;
			}
			if (t.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				map[value] = copy;
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(CloneValue(source.GetValue(i), map), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList source = (IList)value;
				IList copy = (IList)Activator.CreateInstance(t);
				map[value] = copy;
				foreach (object item in source)
				{
					copy.Add(CloneValue(item, map));
				}
				return copy;
			}
			if (IsDictionary(t))
			{
				IDictionary source = (IDictionary)value;
				IDictionary copy = (IDictionary)Activator.CreateInstance(t, t.GetProperty("Comparer").GetValue(value));
				map[value] = copy;
				foreach (DictionaryEntry entry in source)
				{
					copy[CloneValue(entry.Key, map)] = CloneValue(entry.Value, map);
				}
				return copy;
			}
			if (value is Delegate)
			{
				return null;
			}
			object instance;
			try
			{
				instance = Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				instance = RuntimeHelpers.GetUninitializedObject(t);
			}
			map[value] = instance;
			CopyFields(value, instance, map);
			return instance;
		}
	}
}

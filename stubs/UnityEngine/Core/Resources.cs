// Stand-in for Unity's UnityEngine.Resources (files under StandIn.ResourcesPath, prefabs built by StandIn, missing art as blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
		private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		private static Dictionary<string, Type> s_ScriptTypes;

		internal static void ClearCache()
		{
			s_Cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
			{
				return null;
			}
			Type type = systemTypeInstance ?? typeof(Object);
			string key = StandIn.NormalizePath(path);
			string cacheKey = key + "|" + type.FullName;
			Object cached;
			if (s_Cache.TryGetValue(cacheKey, out cached) && cached != null)
			{
				return cached;
			}
			Object asset = LoadUncached(key, type);
			if (asset != null)
			{
				s_Cache[cacheKey] = asset;
			}
			return asset;
		}

		private static Object LoadUncached(string key, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = StandIn.GetPrefab(key);
				if (prefab != null)
				{
					if (typeof(Component).IsAssignableFrom(type))
					{
						return prefab.GetComponent(type);
					}
					return prefab;
				}
				if (type != typeof(Object))
				{
					return null;
				}
			}
			string name = Path.GetFileName(key);
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
			{
				string file = FindFile(key, new[] { ".asset", ".json" });
				if (file != null)
				{
					Object so = LoadScriptableObject(file, name, type);
					if (so != null || type != typeof(Object))
					{
						return so;
					}
				}
				else if (type != typeof(Object))
				{
					return null;
				}
			}
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				string file = FindFile(key, s_TextExtensions);
				if (file != null)
				{
					TextAsset text = new TextAsset(File.ReadAllBytes(file));
					text.name = name;
					return text;
				}
				return null;
			}
			return Placeholder(type, name);
		}

		// A blank stand-in for art that is not shipped (sprites, textures, audio, materials...).
		private static Object Placeholder(Type type, string name)
		{
			if (type.IsAbstract || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
			{
				return null;
			}
			Object o;
			try
			{
				o = (Object)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return null;
			}
			o.name = name;
			return o;
		}

		private static string FindFile(string key, string[] extensions)
		{
			string basePath = Path.Combine(StandIn.ResourcesPath, key);
			string dir = Path.GetDirectoryName(basePath);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string name = Path.GetFileName(basePath);
			foreach (string ext in extensions)
			{
				string exact = basePath + ext;
				if (File.Exists(exact))
				{
					return exact;
				}
			}
			foreach (string file in Directory.GetFiles(dir))
			{
				string ext = Path.GetExtension(file);
				if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)
					&& Array.Exists(extensions, e => string.Equals(e, ext, StringComparison.OrdinalIgnoreCase)))
				{
					return file;
				}
			}
			return null;
		}

		// Script types by short and full name, for a JSON asset's "m_Script" or its file name.
		private static Type ScriptType(string name)
		{
			if (s_ScriptTypes == null)
			{
				s_ScriptTypes = new Dictionary<string, Type>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					foreach (Type t in PlayerLoop.SafeTypes(a))
					{
						if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
						{
							s_ScriptTypes[t.FullName] = t;
							if (!s_ScriptTypes.ContainsKey(t.Name))
							{
								s_ScriptTypes[t.Name] = t;
							}
						}
					}
				}
			}
			Type found;
			return name != null && s_ScriptTypes.TryGetValue(name, out found) ? found : null;
		}

		private static Object LoadScriptableObject(string file, string name, Type requested)
		{
			JObject json;
			try
			{
				json = JToken.Parse(File.ReadAllText(file)) as JObject;
			}
			catch (JsonException)
			{
				return null;
			}
			if (json == null)
			{
				return null;
			}
			Type type = null;
			JToken script = json["m_Script"];
			if (script != null && script.Type == JTokenType.String)
			{
				type = ScriptType((string)script);
				json.Remove("m_Script");
			}
			if (type == null && typeof(ScriptableObject).IsAssignableFrom(requested) && !requested.IsAbstract)
			{
				type = requested;
			}
			if (type == null)
			{
				type = ScriptType(name);
			}
			if (type == null || !requested.IsAssignableFrom(type))
			{
				return null;
			}
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Populate(so, json);
			Cloner.FillNulls(so);
			so.name = name;
			PlayerLoop.CallMessage(so, "Awake");
			PlayerLoop.CallMessage(so, "OnEnable");
			return so;
		}

		// Fills an object's serialized fields (public, or private with [SerializeField]) from JSON; a reference to a
		// UnityEngine.Object is written as its Resources path.
		internal static void Populate(object target, JObject json)
		{
			JsonSerializer serializer = JsonSerializer.Create(SerializerSettings);
			using (JsonReader reader = json.CreateReader())
			{
				serializer.Populate(reader, target);
			}
		}

		private static JsonSerializerSettings s_Settings;

		private static JsonSerializerSettings SerializerSettings
		{
			get
			{
				if (s_Settings == null)
				{
					s_Settings = new JsonSerializerSettings();
					s_Settings.ContractResolver = new FieldResolver();
					s_Settings.Converters.Add(new ObjectReferenceConverter());
					s_Settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
					s_Settings.MissingMemberHandling = MissingMemberHandling.Ignore;
				}
				return s_Settings;
			}
		}

		private sealed class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				if (objectType.IsPrimitive || objectType == typeof(string))
				{
					return members;
				}
				for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						{
							continue;
						}
						if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
						{
							members.Add(f);
						}
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = true;
				p.Writable = true;
				return p;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
				{
					// As Unity does, an object without a parameterless constructor is made without running one.
					c.DefaultCreator = () => objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
						? Activator.CreateInstance(objectType, true)
						: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
				}
				return c;
			}
		}

		private sealed class ObjectReferenceConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
				{
					return null;
				}
				if (reader.TokenType == JsonToken.String)
				{
					string path = (string)reader.Value;
					return path.Length == 0 ? null : Load(path, objectType);
				}
				if (reader.TokenType == JsonToken.StartObject && typeof(ScriptableObject).IsAssignableFrom(objectType) && !objectType.IsAbstract)
				{
					JObject inner = JObject.Load(reader);
					Type type = objectType;
					JToken script = inner["m_Script"];
					if (script != null && script.Type == JTokenType.String)
					{
						Type t = ScriptType((string)script);
						if (t != null && objectType.IsAssignableFrom(t))
						{
							type = t;
						}
						inner.Remove("m_Script");
					}
					ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
					Populate(so, inner);
					Cloner.FillNulls(so);
					PlayerLoop.CallMessage(so, "Awake");
					PlayerLoop.CallMessage(so, "OnEnable");
					return so;
				}
				JToken.Load(reader);
				return null;
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				result[i] = (T)all[i];
			}
			return result;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string key = StandIn.NormalizePath(path ?? "");
			List<Object> found = new List<Object>();
			string dir = Path.Combine(StandIn.ResourcesPath, key);
			HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					string rel = Path.GetRelativePath(StandIn.ResourcesPath, file).Replace('\\', '/');
					rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
					if (names.Add(rel))
					{
						Object o = Load(rel, systemTypeInstance);
						if (o != null && systemTypeInstance.IsInstanceOfType(o))
						{
							found.Add(o);
						}
					}
				}
			}
			foreach (string prefabPath in new List<string>(StandIn.PrefabPaths()))
			{
				if ((key.Length == 0 || prefabPath.StartsWith(key + "/", StringComparison.OrdinalIgnoreCase) || string.Equals(prefabPath, key, StringComparison.OrdinalIgnoreCase)) && names.Add(prefabPath))
				{
					Object o = Load(prefabPath, systemTypeInstance);
					if (o != null && systemTypeInstance.IsInstanceOfType(o))
					{
						found.Add(o);
					}
				}
			}
			if (found.Count == 0 && key.Length > 0)
			{
				Object single = Load(key, systemTypeInstance);
				if (single != null)
				{
					found.Add(single);
				}
			}
			return found.ToArray();
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_Asset = Load(path, type);
			request.Complete();
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (ReferenceEquals(assetToUnload, null))
			{
				return;
			}
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> pair in s_Cache)
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
				{
					keys.Add(pair.Key);
				}
			}
			foreach (string k in keys)
			{
				s_Cache.Remove(k);
			}
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = PlayerLoop.FindObjects(type, true);
			foreach (Object o in s_Cache.Values)
			{
				if (o != null && type.IsInstanceOfType(o) && !found.Contains(o))
				{
					found.Add(o);
				}
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			Object[] all = FindObjectsOfTypeAll(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				result[i] = (T)all[i];
			}
			return result;
		}
	}
}

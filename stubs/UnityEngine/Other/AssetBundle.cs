// Stand-in for Unity's UnityEngine.AssetBundle, AssetBundleRequest and AssetBundleManifest.
// Real Unity bundles cannot be read (loading one answers null, as Unity does for bad data). A stand-in bundle is a UTF-8 JSON file:
//   { "assets": ["path/name", ...], "dependencies": { "bundle": ["dependency", ...] } }
// Its listed assets load as Resources.Load would load them (registered prefabs, shipped data, blank placeholders for art);
// a bundle with "dependencies" is a manifest bundle whose first asset is an AssetBundleManifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class AssetBundleManifest : Object
	{
		internal readonly Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();

		public string[] GetDirectDependencies(string assetBundleName)
		{
			string[] deps;
			return assetBundleName != null && m_Dependencies.TryGetValue(assetBundleName, out deps) ? (string[])deps.Clone() : new string[0];
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object[] m_Assets = new Object[0];

		public Object asset
		{
			get { return m_Assets.Length > 0 ? m_Assets[0] : null; }
		}
	}

	public class AssetBundle : Object
	{
		private readonly List<string> m_AssetNames = new List<string>();
		private AssetBundleManifest m_Manifest;
		private bool m_Unloaded;

		public static AssetBundle LoadFromFile(string path)
		{
			try
			{
				return File.Exists(path) ? Open(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)) : null;
			}
			catch (IOException)
			{
				return null;
			}
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			return Open(binary, "");
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public Object LoadAsset(string name, Type type)
		{
			string listed = Find(name);
			if (m_Unloaded || listed == null)
			{
				return null;
			}
			return Resources.Load(WithoutExtension(listed), type ?? typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return LoadAssetAsync(name, typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			Object asset = LoadAsset(name, type);
			request.m_Assets = asset != null ? new Object[] { asset } : new Object[0];
			request.Complete();
			return request;
		}

		public Object[] LoadAllAssets()
		{
			List<Object> all = new List<Object>();
			if (m_Unloaded)
			{
				return all.ToArray();
			}
			if (m_Manifest != null)
			{
				all.Add(m_Manifest);
			}
			foreach (string name in m_AssetNames)
			{
				Object asset = LoadAsset(name);
				if (asset != null)
				{
					all.Add(asset);
				}
			}
			return all.ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_Unloaded = true;
		}

		private string Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			foreach (string listed in m_AssetNames)
			{
				if (string.Equals(listed, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(Path.GetFileNameWithoutExtension(listed), WithoutExtension(Path.GetFileName(name)), StringComparison.OrdinalIgnoreCase))
				{
					return listed;
				}
			}
			return null;
		}

		private static string WithoutExtension(string path)
		{
			string ext = Path.GetExtension(path);
			return string.IsNullOrEmpty(ext) ? path : path.Substring(0, path.Length - ext.Length);
		}

		private static AssetBundle Open(byte[] binary, string name)
		{
			if (binary == null)
			{
				return null;
			}
			JObject json;
			try
			{
				json = JToken.Parse(Encoding.UTF8.GetString(binary).TrimStart('\uFEFF')) as JObject;
			}
			catch (Exception)
			{
				return null;
			}
			if (json == null || (json["assets"] == null && json["dependencies"] == null))
			{
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			bundle.name = name;
			JArray assets = json["assets"] as JArray;
			if (assets != null)
			{
				foreach (JToken a in assets)
				{
					bundle.m_AssetNames.Add((string)a);
				}
			}
			JObject deps = json["dependencies"] as JObject;
			if (deps != null)
			{
				bundle.m_Manifest = new AssetBundleManifest();
				bundle.m_Manifest.name = "AssetBundleManifest";
				foreach (KeyValuePair<string, JToken> pair in deps)
				{
					List<string> list = new List<string>();
					JArray array = pair.Value as JArray;
					if (array != null)
					{
						foreach (JToken d in array)
						{
							list.Add((string)d);
						}
					}
					bundle.m_Manifest.m_Dependencies[pair.Key] = list.ToArray();
				}
			}
			return bundle;
		}
	}
}

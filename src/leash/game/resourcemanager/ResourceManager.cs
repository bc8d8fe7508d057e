/*
 * Loads Unity assets named by GUID through a manifest that says whether each asset lives in
 * Resources or in an asset bundle. Initialize reads the manifest into a GUID-to-AssetInfo
 * dictionary and builds a name-sorted array that GetGUIDForAsset binary-searches. Every load,
 * synchronous or coroutine-based, increments a per-GUID reference count, and UnloadAsset
 * decrements it, releasing the asset when it reaches zero. Bundle entries resolve their variation
 * through IAssetBundleSystem; Resources entries use their path trimmed past "Resources/". All
 * state is static and shared by every instance, so Initialize must run before any lookup, and
 * Shutdown empties it.
 */
#define ENABLE_LOG_INFO
#define ENABLE_LOG_WARNING
#define ENABLE_LOG_ERROR

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using leash.core.assetbundles;
using leash.core.logging;
using leash.core.subsystems;

namespace leash.game.resourcemanager
{
	public class ResourceManager : ISubsystem, IResourceManager
	{
		private const string kManifestFilename = "ResourceManagerManifest";
		
		/// <summary>
		/// Keyed by GUID; filled from the manifest and read by every lookup.
		/// </summary>
		private static Dictionary<string, AssetInfo> s_ManifestDictionary;
		/// <summary>
		/// Outstanding loads per GUID; entries drop to zero and are never removed.
		/// </summary>
		private static Dictionary<string, int> s_ResourceReferenceCount;
		private static readonly IComparer<GUIDLookupInfo> s_GUIDLookupComparer = new GUIDLookupInfo();
		private static GUIDLookupInfo [] s_GUIDLookup;
		private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Content, "ResourceManager");
		
		#region IResourceManager members
		
		/// <summary>
		/// Explicit interface members, reachable only through an IResourceManager reference.
		/// </summary>
		UnityEngine.Object IResourceManager.LoadAsset(IWeakAssetReference weakAssetReference)
		{
			return InternalLoadAsset<UnityEngine.Object>(weakAssetReference);
		}
		
		T IResourceManager.LoadAsset<T>(IWeakAssetReference weakAssetReference)
		{
			return InternalLoadAsset<T>(weakAssetReference);
		}
		
		/// <summary>
		/// True only when this call brings the count to zero and releases the asset.
		/// </summary>
		bool IResourceManager.UnloadAsset(IWeakAssetReference weakAssetReference)
		{
			return DecrementReferenceCount(weakAssetReference);
		}
		
		#endregion
		
		#region ISubsystem members

		public Type[] GetDependencies()
		{
			return new Type[]
			{
				typeof(IAssetBundleSystem),
				typeof(leash.game.assetbundles.IAssetBundleDownloader),
			};
		}
		
		/// <summary>
		/// All work is synchronous; the coroutine ends on its first step.
		/// </summary>
		public System.Collections.IEnumerator Initialize(SubsystemContainer container)
		{
			LoadManifestFile();
			s_ResourceReferenceCount = new Dictionary<string, int>();
			yield break;
		}
		
		/// <summary>
		/// Empties the dictionaries instead of nulling them; the GUID lookup becomes null until the
		/// next Initialize.
		/// </summary>
		public void Shutdown()
		{
			s_ManifestDictionary = new Dictionary<string, AssetInfo>();
			s_ResourceReferenceCount = new Dictionary<string, int>();
			s_GUIDLookup = null;
			
			Resources.UnloadUnusedAssets();
		}
		
		#endregion
		
		T InternalLoadAsset<T>(IWeakAssetReference weakAssetReference) where T : UnityEngine.Object
		{
			// The count rises before loading, so even a null Resources.Load result still counts as
			// one load.
			IncrementReferenceCount(weakAssetReference);
			
			AssetInfo assetInfo = GetAssetInfo(weakAssetReference);
			
			if (!string.IsNullOrEmpty(assetInfo.BundleName))
			{
				return LoadFromBundle(weakAssetReference, true) as T;
			}
			
			string trimmedPath = GetTrimmedAssetPath(assetInfo.AssetPath);
			T resource = Resources.Load<T>(trimmedPath);
			
			return resource;
		}
		
		#region WeakAssetReference interface
		
		public void LoadAssetAsync(IWeakAssetReference weakAssetReference, Action<UnityEngine.Object> callback)
		{
			// A null reference completes at once with a null result instead of starting the
			// coroutine.
			if (weakAssetReference == null)
			{
				s_LogEmitter.Warning("LoadAssetAsync", "weakAssetReference is null");
				if (callback != null)
				{
					callback(null);
				}
				return;
			}
			
			MonoSingleton<ZProcessor>.Instance.StartCoroutine(InternalLoadAssetAsync(weakAssetReference, callback));
		}
		
		public void LoadAssetAsync<T>(IWeakAssetReference weakAssetReference, Action<T> callback) where T : UnityEngine.Object
		{
			if (weakAssetReference == null)
			{
				s_LogEmitter.Warning("LoadAssetAsync<T>", "weakAssetReference is null");
				if (callback != null)
				{
					callback(null);
				}
				return;
			}
			
			// create a closure so we can (safely) cast to T
			Action<UnityEngine.Object> typeUnsafeCallback = null;
			// The wrapper casts with as, so an asset of another type reaches the caller as null; a
			// null callback stays null.
			if (callback != null)
			{
				typeUnsafeCallback = delegate(UnityEngine.Object obj)
				{
					callback(obj as T);
				};
			}
			
			MonoSingleton<ZProcessor>.Instance.StartCoroutine(InternalLoadAssetAsync(weakAssetReference, typeUnsafeCallback));
		}
		
		public bool IsAssetAvailable(IWeakAssetReference weakAssetReference)
		{
			AssetInfo assetInfo = GetAssetInfo(weakAssetReference);
			if (assetInfo == null)
			{
				return false;
			}
			
			if (String.IsNullOrEmpty(assetInfo.BundleName))
			{
				// we're loading from Resources, which is available out of the box
				return true;
			}
			else
			{
				// we're loading from bundle
				IAssetBundleSystem bundleSystem = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
				string bundleName = assetInfo.BundleName;
				// The bundle name is replaced by its resolved variation before the availability
				// check.
				bundleSystem.GetVariation(ref bundleName, true);
				return bundleSystem.IsBundleAvailable(bundleName);
			}
		}
		
		public bool RequestDownload(IWeakAssetReference weakAssetReference, DownloadFlags flags)
		{
			AssetInfo assetInfo = GetAssetInfo(weakAssetReference);
			// Resources entries report success with no download.
			if (String.IsNullOrEmpty(assetInfo.BundleName))
			{
				// built-in asset, already available
				return true;
			}
			else
			{
				// we're loading from bundle
				IAssetBundleSystem bundleSystem = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
				string bundleName = assetInfo.BundleName;
				bundleSystem.GetVariation(ref bundleName, true);
				return bundleSystem.RequestBundleDownload(bundleName, flags);
			}
		}
		
		#endregion
		
		#region asset lookups
		
		private static UnityEngine.Object LoadFromBundle(IWeakAssetReference weakAssetReference, bool load)
		{
			IAssetBundleSystem bundleSystem = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
			AssetInfo assetInfo = GetAssetInfo(weakAssetReference);
			string bundleName = assetInfo.BundleName;
			// If no variation resolves, the built-in variant is used, so "pets" becomes
			// "pets.built-in".
			if (!bundleSystem.GetVariation(ref bundleName, true))
			{
				s_LogEmitter.Warning("LoadFromBundle", "Bundle variation unable to be set. Defaulting to built-in.");
				bundleName = bundleName + ".built-in";
			}
			
			// The same call pins (load true) or releases (load false) the bundle; only a pinning
			// call returns an asset.
			bundleSystem.SetLoad(bundleName, load);
			
			if (load)
			{
				// get the asset from the bundle
				return bundleSystem.Get(bundleName, assetInfo.AssetName);
			}
			else
			{
				// done with the object in the bundle
				return null;
			}
		}
		
		/// <summary>
		/// Names are compared upper-cased; entries sharing a name sit next to each other after
		/// sorting, so the search lands inside that run.
		/// </summary>
		public string GetGUIDForAsset(string assetName, string pathIncludes)
		{
			GUIDLookupInfo key = new GUIDLookupInfo();
			key.AssetName = assetName.ToUpper();
			int index = Array.BinarySearch(s_GUIDLookup, key, s_GUIDLookupComparer);
			
			if (index < 0)
			{
				// asset not found
				return String.Empty;
			}
			
			// Without a filter, whichever same-named entry the search reached is returned, not
			// necessarily the first.
			if (String.IsNullOrEmpty(pathIncludes))
			{
				return s_GUIDLookup[index].GUID;
			}
			else
			{
				// find the first asset that matches 'pathIncludes'
				
				// step back to the first similarly named asset
				--index;
				// Walks back to just before the run; for names [A, B, B, B, C] with a hit at 3,
				// index stops at 0 and the increment sets it to 1.
				while (index >= 0)
				{
					if (s_GUIDLookup[index].AssetName != key.AssetName)
					{
						// we stepped past the first asset with the same name
						break;
					}
					--index;
				}
				
				++index;
				while (index < s_GUIDLookup.Length)
				{
					if (s_GUIDLookup[index].AssetName != key.AssetName)
					{
						// we went passed the last similarly named asset
						break;
					}
					
					// Returns the first entry in the run whose path contains the fragment, for
					// example "Pets/" to tell apart two "DOG" assets.
					if (s_GUIDLookup[index].AssetPath.Contains(pathIncludes))
					{
						// we found an asset with the same name and path
						return s_GUIDLookup[index].GUID;
					}
					
					++index;
				}
				
				// domain specific asset not found
				return String.Empty;
			}
		}
		
		/// <summary>
		/// Serves as both lookup entry and comparer, ordering by AssetName only.
		/// </summary>
		private struct GUIDLookupInfo : IComparer<GUIDLookupInfo>
		{
			public string AssetName;
			public string AssetPath;
			public string GUID;
			
			int IComparer<GUIDLookupInfo>.Compare(GUIDLookupInfo x, GUIDLookupInfo y)
			{
				return x.AssetName.CompareTo(y.AssetName);
			}
		}
		
		#endregion
		
		#region helpers
		
		static void LoadManifestFile()
		{
			TextAsset textAsset = Resources.Load(kManifestFilename) as TextAsset;
			JSONSerializer serializer = new JSONSerializer();
			// Manifest keys are GUIDs and values give asset name, path and bundle.
			s_ManifestDictionary = serializer.Deserialize(textAsset.text, typeof(Dictionary<string, AssetInfo>)) as Dictionary<string, AssetInfo>;
			
			CreateAssetToGUIDLookup();
			
			// The text asset is unloaded once parsed, since only the dictionary and lookup are
			// kept.
			Resources.UnloadAsset(textAsset);
		}

		/// <summary>
		/// One entry per manifest pair, with the GUID taken from the key.
		/// </summary>
		static void CreateAssetToGUIDLookup()
		{
			s_GUIDLookup = new GUIDLookupInfo[s_ManifestDictionary.Count];
			int index = 0;
			
			foreach (var pair in s_ManifestDictionary)
			{
				s_GUIDLookup[index].AssetName = pair.Value.AssetName;
				s_GUIDLookup[index].AssetPath = pair.Value.AssetPath;
				s_GUIDLookup[index].GUID = pair.Key;
				++index;
			}
			
			Array.Sort(s_GUIDLookup, s_GUIDLookupComparer);
		}

		static string GetTrimmedAssetPath(string assetPath)
		{
			s_LogEmitter.Assert(assetPath.Contains("Resources"), "GetTrimmedAssetPath", "WeakAssetReference ({0}) must reference object in a Resources folder.", assetPath);
			
			// trim up to and including 'Resources/'
			string trimmed = assetPath.Substring(assetPath.LastIndexOf("Resources") + 10);
			
			// trim the file extension so we can do a lookup
			trimmed = System.IO.Path.ChangeExtension(trimmed, null);
			
			return trimmed;
		}
		
		static void IncrementReferenceCount(IWeakAssetReference weakAssetReference)
		{
			if (!s_ResourceReferenceCount.ContainsKey(weakAssetReference.GUID))
			{
				s_ResourceReferenceCount.Add(weakAssetReference.GUID, 1);
			}
			else
			{
				++s_ResourceReferenceCount[weakAssetReference.GUID];
			}
		}
		
		static bool DecrementReferenceCount(IWeakAssetReference weakAssetReference)
		{
			if (s_ResourceReferenceCount.ContainsKey(weakAssetReference.GUID))
			{
				--s_ResourceReferenceCount[weakAssetReference.GUID];
				
				// Clamps at zero; two loads then two unloads return false, then true.
				if (s_ResourceReferenceCount[weakAssetReference.GUID] <= 0)
				{
					s_ResourceReferenceCount[weakAssetReference.GUID] = 0;
					if (String.IsNullOrEmpty(GetAssetInfo(weakAssetReference).BundleName))
					{
						// we're loading from Resources.
						Resources.UnloadUnusedAssets();
					}
					else
					{
						// release the asset from the bundle
						LoadFromBundle(weakAssetReference, false);
					}
					
					return true;
				}
			}
			
			return false;
		}
		
		static AssetInfo GetAssetInfo(IWeakAssetReference weakAssetReference)
		{
			s_LogEmitter.Assert(s_ManifestDictionary.ContainsKey(weakAssetReference.GUID), "GetAssetInfo", "ResourceManager: GUID {0} does not exist in the manifest", weakAssetReference.GUID);
		    // The indexer throws KeyNotFoundException for a GUID missing from the manifest.
		    return s_ManifestDictionary[weakAssetReference.GUID];
		}
	
		#endregion
	
		#region Coroutines
		
		IEnumerator InternalLoadAssetAsync(IWeakAssetReference weakAssetReference, Action<UnityEngine.Object> callback)
		{
			AssetInfo ai = GetAssetInfo(weakAssetReference);
			if (!String.IsNullOrEmpty(ai.BundleName))
			{
				// we're loading from bundle
				IAssetBundleSystem bundleSystem = SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
				// Without a bundle system the callback gets null and no reference is counted.
				if (bundleSystem == null)
				{
					s_LogEmitter.Error("InternalLoadAssetAsync", "AssetBundleSystem unavailable");
					if (callback != null)
					{
						callback(null);
					}
				}
				else
				{
					string bundleName = ai.BundleName;
					bundleSystem.GetVariation(ref bundleName, true);
					// For bundles the count rises before the asynchronous fetch; for Resources it
					// rises only after the request completes.
					IncrementReferenceCount(weakAssetReference);
					bundleSystem.SetLoad(bundleName, true);
					bundleSystem.GetAsync(bundleName, ai.AssetName, callback);
				}
				yield break;
			}
			
			ResourceRequest request = Resources.LoadAsync(GetTrimmedAssetPath(ai.AssetPath));
			
			yield return request;
			
			IncrementReferenceCount(weakAssetReference);
			
			if (callback != null)
			{
				callback(request.asset);
			}
		}
		
		#endregion
	}
}

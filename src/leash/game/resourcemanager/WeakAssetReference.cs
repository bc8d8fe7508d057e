#define ENABLE_LOG_ERROR

using System;
using System.Collections.Generic;
using UnityEngine;
using leash.core.assetbundles;
using leash.core.logging;
using leash.core.subsystems;

namespace leash.game.resourcemanager
{
	/// A version of an asset reference that can be resolved at runtime.
	[Serializable]
	public class WeakAssetReference : IWeakAssetReference
	{
		[SerializeField]
		protected string m_AssetGuid = String.Empty;
		[SerializeField]
		protected string m_AssetName = String.Empty;
		
		[NonSerialized]
		private UnityEngine.Object m_LoadedObject;
		[NonSerialized]
		private bool m_LoadInProgress;
		[NonSerialized]
		private bool m_UnloadedDuringLoad;
		[NonSerialized]
		private List<Action<UnityEngine.Object>> m_LoadCallbacks;
		
		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Util, "WeakAssetReference");
		
		/// Constructor
		public WeakAssetReference(string guid, string assetName)
		{
			m_AssetGuid = guid;
			m_AssetName = assetName;
		}

		/// Resolve the object synchronously
		public T LoadAsset<T>() where T : UnityEngine.Object
		{
			// An empty GUID means no asset is set, so the resource manager is never asked.
			if (String.IsNullOrEmpty(m_AssetGuid))
			{
				return null;
			}
			// only need to resolve if the object isn't loaded yet
			if ((this.m_LoadedObject == null) &&
			    this.IsAvailable)
			{
				this.m_LoadedObject = SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>().LoadAsset<T>(this);
			}
			
			// Null if the cached object is not a T, for instance one loaded earlier as another
			// type.
			return this.m_LoadedObject as T;
		}

		/// Resolve the object asynchronously
		public void LoadAssetAsync<T>(Action<UnityEngine.Object> callback) where T : UnityEngine.Object
		{
			if (callback != null)
			{
				// Queued before the in-progress check so callers arriving mid-load are called when
				// it finishes.
				LoadCallbacks.Add(callback);
			}
			
			if (m_LoadInProgress)
			{
				return;
			}
			
			if (this.m_LoadedObject != null)
			{
				// short circuit to the already-loaded object
				ObjectLoaded(this.m_LoadedObject as T);
				return;
			}
			
			// Set before the request so a load that completes synchronously can still clear it in
			// ObjectLoaded.
			m_LoadInProgress = true;
			SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>().LoadAssetAsync<T>(this, ObjectLoaded);
		}

		/// Attempt to unload a loaded object.
		/// To load an object again, call the load method again.
		public void UnloadAsset()
		{
			if (m_LoadInProgress)
			{
				// recorded as a todo since loading was in progress
				m_UnloadedDuringLoad = true;
				return;
			}
			
			s_Log.Assert(this.m_LoadedObject != null, "UnloadAsset", "Trying to unload WeakAssetReference object that is not loaded");
			
			this.m_LoadedObject = null;
			
			IResourceManager resManager = SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>();
			if (resManager != null)
			{
				resManager.UnloadAsset(this);
			}
		}

		/// The asset's GUID
		public string GUID { get { return m_AssetGuid; } }
		/// The name of the asset file
		public string AssetName { get { return m_AssetName; } }
		/// The loaded object. May be null.
		public UnityEngine.Object LoadedObject { get { return this.m_LoadedObject; } }
		/// Can the object be loaded
		public bool IsAvailable { get { return SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>().IsAssetAvailable(this); } }
		/// Attempt to download the asset.
		public bool TryDownloadObject(DownloadFlags flags)
		{
			IResourceManager rscManager = SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>();
			// Download is requested only when the asset is not already available.
			return (rscManager.IsAssetAvailable(this) || rscManager.RequestDownload(this, flags));
		}
		
		private void ObjectLoaded<T>(T obj) where T : UnityEngine.Object
		{
			m_LoadedObject = obj;
			
			// Queued callbacks are not invoked here and stay in the list for the next load.
			if (m_UnloadedDuringLoad)
			{
				m_UnloadedDuringLoad = false;
				// Cleared first, or UnloadAsset would defer again and return.
				m_LoadInProgress = false;
				UnloadAsset();
				return;
			}
			
			// Count is re-read each pass, so callbacks queued by a callback during this loop also
			// run before Clear.
			for (int count = 0; count < LoadCallbacks.Count; ++count)
			{
				LoadCallbacks[count](this.m_LoadedObject as T);
			}
			LoadCallbacks.Clear();
			
			m_LoadInProgress = false;
		}
		
		private List<Action<UnityEngine.Object>> LoadCallbacks
		{
			get
			{
				if (m_LoadCallbacks == null)
				{
					m_LoadCallbacks = new List<Action<UnityEngine.Object>>();
				}
				return m_LoadCallbacks;
			}
		}
	}
}

/*
 * Declares the asset subsystem, addressed through IWeakAssetReference: synchronous and
 * callback-based loading, untyped or typed to a UnityEngine.Object subtype. It also covers
 * unloading, an availability check and download requests carrying DownloadFlags, each of the three
 * reporting through a bool.
 */
using System;
using leash.core.assetbundles;
using leash.core.subsystems;
using UnityEngine;

namespace leash.game.resourcemanager
{
	public interface IResourceManager : ISubsystem
	{
		UnityEngine.Object LoadAsset (IWeakAssetReference weakAssetReference);

		T LoadAsset<T> (IWeakAssetReference weakAssetReference) where T : UnityEngine.Object;

		void LoadAssetAsync (IWeakAssetReference weakAssetReference, Action<UnityEngine.Object> callback);

		void LoadAssetAsync<T> (IWeakAssetReference weakAssetReference, Action<T> callback) where T : UnityEngine.Object;

		string GetGUIDForAsset(string assetName, string pathIncludes);

		bool UnloadAsset (IWeakAssetReference weakAssetReference);

		bool IsAssetAvailable (IWeakAssetReference weakAssetReference);

		bool RequestDownload(IWeakAssetReference weakAssetReference, DownloadFlags flags);
	}
}

using System;
using System.Collections.Generic;
using leash.core.subsystems;

namespace leash.core.assetbundles
{
	/// <summary>
	/// The downloadable content: which bundles the active manifest lists, whether they (and their dependencies) are on
	/// the device, their downloads by priority, and loading assets out of them.
	/// </summary>
	public interface IAssetBundleSystem : ISubsystem
	{
		string ActiveVersion { get; }

		bool IsInitialized { get; }

		bool NeedsStartupDownloads { get; }

		bool StartupDownloadOverOTA { get; }

		bool QueueDownloads { get; set; }

		void GetAsync( string assetBundleName, string assetName, Action<UnityEngine.Object> callback );

		void GetAsync<T>( string assetBundleName, string assetName, Action<T> callback ) where T : UnityEngine.Object;

		UnityEngine.Object Get( string assetBundleName, string assetName );

		bool IsAssetBundle( string assetBundleName );

		bool IsBundleAvailable( string bundleName );

		bool IsPriorityAvailable( int priority, bool includeOptional = false );

		bool RequestBundleDownload( string bundleName, DownloadFlags flags );

		bool GetVariation( ref string assetBundleName, bool assertIfNotFound );

		bool IsLoaded( string assetName );

		string GetMoviePath( string moviePath, ref bool isAbsolute );

		bool IsMovieAvailable( string moviePath );

		bool SetLoad( string assetName, bool enable );

		void RetryDownloads( DownloadFlags flags );

		float SnapshotDownloadProgress();

		void TakeDownloadSnapshot( bool includeOptional = false );

		List<DLCCache.DownloadEntry> Debug_GetSnapShot();

		bool ProcessQueuedDownloads( bool promptOnNoNetwork = true );

		void InProgressDownloadsPriorityChange( DownloadFlags flags );

		bool StartManifestDownloadForPriority( int priority, DownloadFlags flags );
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using leash.core.assetbundles;
using leash.core.logging;
using leash.game.assetbundlesystem;
using UnityEngine;

/// <summary>
/// The device's store of downloadable content: where each manifest entry's file is (the cache, or the streaming
/// assets the app ships), the downloads from the DLC server (m_ServerRoot) with their queue and progress, and whether
/// the network may be used (cellular data only once the player allows it).
/// A download is written to a .part file, moved in place when complete, and announced by DownloadCompleteEvent;
/// one that fails for want of a network raises DownloadFailedEvent, and a full disk FileSaveFailedEvent.
/// </summary>
public class DLCCache
{
	public const string kCacheFolder = "DLC";
	public const string kInProgressExtension = ".part";
	public const string kBundleFolder = "AssetBundles/android";
	public const string kMovieFolder = "Movies";
	private const int kMaxRetries = 3;
	private const int kDiskFullHresult = 112;

	[Flags]
	public enum DownloadRequestFlags
	{
		None = 0,
		Queued = 1 << 0,
		Background = 1 << 1,
		Immediate = 1 << 2,
	}

	[Flags]
	public enum FailureTypes
	{
		None = 0,
		OutOfStorage = 1 << 0,
		WriteError = 1 << 1,
	}

	public enum FileType
	{
		AssetBundleFile,
		ManifestFile,
		MovieFile,
	}

	public enum FilePathType
	{
		Default,
		ForceCachePath,
		ForceStreamingAssetsPath,
	}

	public enum NetworkAvailabilityCheck
	{
		/// <summary>Any connection, but cellular data only when the player allowed it.</summary>
		Default,
		/// <summary>Any connection.</summary>
		None,
		/// <summary>Any connection, whatever the cellular data setting.</summary>
		IgnoreCellDataFlag,
		/// <summary>As Default, and asks for the player's permission when only cellular data is there.</summary>
		CheckForCellularNetworkPermission,
	}

	/// <summary>
	/// One file to download: its manifest entry, its state and progress.
	/// </summary>
	public class DownloadEntry
	{
		public DownloadEntry()
		{
			State = DownloadState.Unknown;
		}

		public DownloadEntry( ManifestEntry manifestEntry ) : this()
		{
			ManifestEntry = manifestEntry;
		}

		public ManifestEntry ManifestEntry { get; set; }

		/// <summary>
		/// Whether the file is an asset bundle (not a manifest or a movie).
		/// </summary>
		public bool IsAssetBundle
		{
			get { return ManifestEntry != null && ManifestEntry.FileType == FileType.AssetBundleFile; }
		}

		public DownloadState State { get; set; }

		public DownloadRequestFlags Flags { get; set; }

		public long DownloadID { get; set; }

		public long BytesReceived { get; set; }

		public int Retries { get; set; }

		internal readonly List<DownloadCallback> Callbacks = new List<DownloadCallback>();
	}

	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Content, "DLCCache" );

	public string m_ServerRoot;

	private readonly List<DownloadEntry> m_Downloads = new List<DownloadEntry>();
	private readonly List<DownloadEntry> m_Queued = new List<DownloadEntry>();

	public static FailureTypes Failures { get; set; }

	public static bool UseCellularNetwork { get; set; }

	public static bool NeedCellNetworkPermission { get; set; }

	public static bool RePromptOnNoNetwork { get; set; }

	public static string CachePath
	{
		get { return Path.Combine( Application.persistentDataPath, kCacheFolder ); }
	}

	public static string GetPlatform()
	{
		return "android";
	}

	public static bool IsNetworkAvailable( NetworkAvailabilityCheck check = NetworkAvailabilityCheck.Default )
	{
		NetworkReachability reachability = Application.internetReachability;
		if ( reachability == NetworkReachability.NotReachable )
		{
			return false;
		}

		if ( reachability == NetworkReachability.ReachableViaCarrierDataNetwork && !UseCellularNetwork )
		{
			switch ( check )
			{
				case NetworkAvailabilityCheck.Default:
					return false;
				case NetworkAvailabilityCheck.CheckForCellularNetworkPermission:
					NeedCellNetworkPermission = true;
					return false;
			}
		}
		return true;
	}

	#region files

	/// <summary>
	/// The file's path: in the cache, or (for a built-in file not in the cache) in the streaming assets.
	/// </summary>
	public string GetFilePath( ManifestEntry entry, FilePathType pathType = FilePathType.Default )
	{
		string cachePath = Path.Combine( CachePath, CacheFileName( entry ) );
		string streamingPath = Path.Combine( Application.streamingAssetsPath, StreamingRelativePath( entry ) );
		switch ( pathType )
		{
			case FilePathType.ForceCachePath:
				return cachePath;
			case FilePathType.ForceStreamingAssetsPath:
				return streamingPath;
			default:
				return ( !File.Exists( cachePath ) && entry.IsBuiltIn && File.Exists( streamingPath ) ) ? streamingPath : cachePath;
		}
	}

	/// <summary>
	/// Whether the entry's file is on the device: in the cache, or (includeBuiltIn) shipped in the streaming assets.
	/// </summary>
	public bool HasFile( ManifestEntry entry, bool includeBuiltIn )
	{
		if ( entry == null )
		{
			return false;
		}
		if ( File.Exists( GetFilePath( entry, FilePathType.ForceCachePath ) ) )
		{
			return true;
		}
		return includeBuiltIn && entry.FileType != FileType.AssetBundleFile && File.Exists( GetFilePath( entry, FilePathType.ForceStreamingAssetsPath ) );
	}

	public string LoadFileAsString( ManifestEntry entry )
	{
		string path = FindFile( entry );
		return path != null ? File.ReadAllText( path ) : null;
	}

	public AssetBundle LoadFileAsAssetBundle( ManifestEntry entry )
	{
		string path = FindFile( entry );
		return path != null ? AssetBundle.LoadFromFile( path ) : null;
	}

	/// <summary>
	/// Deletes the files that downloads left unfinished.
	/// </summary>
	public void ClearInProgressFiles( string releaseVersion )
	{
		if ( !Directory.Exists( CachePath ) )
		{
			return;
		}
		foreach ( string file in Directory.GetFiles( CachePath, "*" + kInProgressExtension ) )
		{
			s_Log.Info( "ClearInProgressFiles", "Deleting unfinished download {0} ({1})", Path.GetFileName( file ), releaseVersion );
			File.Delete( file );
		}
	}

	private string FindFile( ManifestEntry entry )
	{
		string cachePath = GetFilePath( entry, FilePathType.ForceCachePath );
		if ( File.Exists( cachePath ) )
		{
			return cachePath;
		}
		string streamingPath = GetFilePath( entry, FilePathType.ForceStreamingAssetsPath );
		if ( entry.FileType != FileType.AssetBundleFile && File.Exists( streamingPath ) )
		{
			return streamingPath;
		}

		s_Log.Warning( "FindFile", "{0} is not on the device", entry.AssetName );
		ZEventSystem.Raise( new FileNotAvailableEvent( new DownloadEntry( entry ) ) );
		return null;
	}

	// manifest_<release> and manifest.txt keep their names; bundles and movies carry their version.
	private static string CacheFileName( ManifestEntry entry )
	{
		if ( entry.AssetName.StartsWith( "manifest" ) )
		{
			return entry.AssetName;
		}
		return entry.AssetName + "_" + entry.VersionString;
	}

	private static string StreamingRelativePath( ManifestEntry entry )
	{
		switch ( entry.FileType )
		{
			case FileType.MovieFile:
				return kMovieFolder + "/" + entry.AssetName + "_LOD" + LOD.Priorities[0] + "_" + entry.VersionString;
			case FileType.ManifestFile:
				return entry.AssetName.StartsWith( "manifest" ) ? entry.AssetName : kBundleFolder + "/" + CacheFileName( entry );
			default:
				return kBundleFolder + "/" + CacheFileName( entry );
		}
	}

	#endregion

	#region downloads

	/// <summary>
	/// Downloads the entry's file into the cache (or queues it, with DownloadRequestFlags.Queued). The callback gets
	/// the final status. Answers the download's id, or 0 when it could not start.
	/// </summary>
	public long DownloadFile( ManifestEntry entry, DownloadCallback callback, DownloadRequestFlags flags = DownloadRequestFlags.None )
	{
		DownloadEntry download = FindDownload( entry );
		if ( download != null )
		{
			if ( callback != null )
			{
				download.Callbacks.Add( callback );
			}
			if ( download.State == DownloadState.Pending || download.State == DownloadState.InProgress )
			{
				return download.DownloadID;
			}
		}
		else
		{
			download = new DownloadEntry( entry );
			if ( callback != null )
			{
				download.Callbacks.Add( callback );
			}
			m_Downloads.Add( download );
		}

		download.Flags = flags;
		if ( ( flags & DownloadRequestFlags.Queued ) != 0 )
		{
			download.State = DownloadState.Pending;
			if ( !m_Queued.Contains( download ) )
			{
				m_Queued.Add( download );
			}
			return -1;
		}
		return Start( download );
	}

	public bool DownloadInProgress( ManifestEntry entry )
	{
		DownloadEntry download = FindDownload( entry );
		return download != null && ( download.State == DownloadState.Pending || download.State == DownloadState.InProgress );
	}

	public int QueuedDownloadCount()
	{
		return m_Queued.Count;
	}

	public bool QueuedDownlaodsOverOTA()
	{
		return m_Queued.Count > 0 && Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
	}

	/// <summary>
	/// Starts the queued downloads; with no usable network, raises NetworkNotAvailableEvent instead (promptOnNoNetwork).
	/// </summary>
	public void StartQueuedDownloads( bool promptOnNoNetwork )
	{
		if ( !IsNetworkAvailable( NetworkAvailabilityCheck.Default ) )
		{
			if ( promptOnNoNetwork && m_Queued.Count > 0 )
			{
				ZEventSystem.Raise( new NetworkNotAvailableEvent( UseCellularNetwork ) );
			}
			return;
		}

		List<DownloadEntry> queued = new List<DownloadEntry>( m_Queued );
		m_Queued.Clear();
		foreach ( DownloadEntry download in queued )
		{
			download.Flags &= ~DownloadRequestFlags.Queued;
			Start( download );
		}
	}

	/// <summary>
	/// Starts again the downloads that failed, and the queued ones (held while there was no network).
	/// </summary>
	public void RestartDownloads( DownloadRequestFlags flags )
	{
		StartQueuedDownloads( false );
		foreach ( DownloadEntry download in new List<DownloadEntry>( m_Downloads ) )
		{
			if ( download.State == DownloadState.Failed || download.State == DownloadState.OutOfSpace || download.State == DownloadState.Cancelled )
			{
				download.Retries = 0;
				download.Flags = flags;
				Start( download );
			}
		}
	}

	public void InProgressDownloadPriorityChange( DownloadRequestFlags flags )
	{
		foreach ( DownloadEntry download in m_Downloads )
		{
			if ( download.State == DownloadState.InProgress || download.State == DownloadState.Pending )
			{
				download.Flags = ( download.Flags & DownloadRequestFlags.Queued ) | flags;
			}
		}
	}

	/// <summary>
	/// The downloads not yet done (only the required files, unless includeOptional).
	/// </summary>
	public int GetDownloadCount( bool includeOptional )
	{
		int count = 0;
		foreach ( DownloadEntry download in m_Downloads )
		{
			if ( download.State != DownloadState.Success && ( includeOptional || download.ManifestEntry.Required ) )
			{
				count++;
			}
		}
		return count;
	}

	public void ProgressSnapshot( out List<DownloadEntry> snapshot, bool includeOptional )
	{
		snapshot = new List<DownloadEntry>();
		foreach ( DownloadEntry download in m_Downloads )
		{
			if ( download.State != DownloadState.Success && ( includeOptional || download.ManifestEntry.Required ) )
			{
				snapshot.Add( download );
			}
		}
	}

	/// <summary>
	/// How much of the snapshot's bytes have arrived, from 0 to 1.
	/// </summary>
	public float GetDownloadProgress( List<DownloadEntry> snapshot )
	{
		if ( snapshot == null || snapshot.Count == 0 )
		{
			return 1f;
		}

		double total = 0;
		double received = 0;
		foreach ( DownloadEntry download in snapshot )
		{
			long size = Math.Max( 1L, download.ManifestEntry.Size );
			total += size;
			if ( download.State == DownloadState.Success )
			{
				received += size;
			}
			else if ( download.State == DownloadState.InProgress )
			{
				DownloadStatus status;
				HttpDownloader.Get.GetStatus( download.DownloadID, out status );
				received += Math.Min( size, status.BytesReceived );
			}
		}
		return (float)( received / total );
	}

	private DownloadEntry FindDownload( ManifestEntry entry )
	{
		return m_Downloads.Find( d => d.ManifestEntry == entry || ( d.ManifestEntry.AssetName == entry.AssetName && d.ManifestEntry.Version == entry.Version ) );
	}

	private long Start( DownloadEntry download )
	{
		if ( string.IsNullOrEmpty( m_ServerRoot ) || !IsNetworkAvailable( NetworkAvailabilityCheck.IgnoreCellDataFlag ) )
		{
			download.State = DownloadState.Failed;
			return 0;
		}

		ManifestEntry entry = download.ManifestEntry;
		string remoteUrl = m_ServerRoot + "/" + StreamingRelativePath( entry );
		string localFile = GetFilePath( entry, FilePathType.ForceCachePath ) + kInProgressExtension;
		RequestFlags requestFlags = ( download.Flags & DownloadRequestFlags.Background ) != 0 ? RequestFlags.Background : RequestFlags.None;

		s_Log.Info( "Start", "Downloading {0}", remoteUrl );
		download.State = DownloadState.InProgress;
		download.BytesReceived = 0;
		download.DownloadID = HttpDownloader.Get.RequestDownload( remoteUrl, localFile, requestFlags, status => OnDownloadDone( download, localFile, status ) );
		return download.DownloadID;
	}

	private void OnDownloadDone( DownloadEntry download, string localFile, DownloadStatus status )
	{
		string finalFile = localFile.Substring( 0, localFile.Length - kInProgressExtension.Length );
		if ( status.State == DownloadState.Success )
		{
			try
			{
				if ( File.Exists( finalFile ) )
				{
					File.Delete( finalFile );
				}
				File.Move( localFile, finalFile );
			}
			catch ( IOException e )
			{
				bool diskFull = ( e.HResult & 0xFFFF ) == kDiskFullHresult;
				s_Log.Error( "OnDownloadDone", "Could not keep {0}: {1}", finalFile, e.Message );
				Failures |= diskFull ? FailureTypes.OutOfStorage : FailureTypes.WriteError;
				status.State = diskFull ? DownloadState.OutOfSpace : DownloadState.Failed;
				ZEventSystem.Raise( new FileSaveFailedEvent( download, diskFull ? kDiskFullHresult : 0, false ) );
			}
		}
		else if ( File.Exists( localFile ) )
		{
			File.Delete( localFile );
		}

		download.State = status.State;
		download.BytesReceived = status.BytesReceived;
		status.LocalURL = finalFile;

		if ( status.State == DownloadState.Failed && status.HttpErrorStatus == 0 && download.Retries < kMaxRetries )
		{
			// No answer from the server: try again while a network is there.
			download.Retries++;
			s_Log.Warning( "OnDownloadDone", "Download of {0} failed ({1}), attempt {2}", download.ManifestEntry.AssetName, status.RemoteURL, download.Retries );
			ZEventSystem.Raise( new DownloadFailedEvent( download ) );
			return;
		}

		if ( status.State != DownloadState.Success )
		{
			s_Log.Warning( "OnDownloadDone", "Download of {0} ended as {1} (HTTP {2})", download.ManifestEntry.AssetName, status.State, status.HttpErrorStatus );
		}

		List<DownloadCallback> callbacks = new List<DownloadCallback>( download.Callbacks );
		download.Callbacks.Clear();
		foreach ( DownloadCallback callback in callbacks )
		{
			callback( status );
		}
		ZEventSystem.Raise( new DownloadCompleteEvent( download ) );
	}

	#endregion
}

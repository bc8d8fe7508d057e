using System.IO;
using UnityEngine;

/// <summary>
/// The Android downloader of files: downloads go through WebClientHttpDownloader; InternalFilesDir and
/// ExternalFilesDir are the app's private and shared storage folders (both under Application.persistentDataPath).
/// </summary>
public class AndroidHttpDownloader : IHttpDownloader
{
	private readonly WebClientHttpDownloader m_Downloader = new WebClientHttpDownloader();

	public static string InternalFilesDir
	{
		get { return Application.persistentDataPath; }
	}

	public static string ExternalFilesDir
	{
		get { return Path.Combine( Application.persistentDataPath, "external" ); }
	}

	public long RequestDownload( string remoteUrl, string localFile, RequestFlags flags, DownloadCallback callback )
	{
		if ( !string.IsNullOrEmpty( localFile ) )
		{
			string folder = Path.GetDirectoryName( localFile );
			if ( !string.IsNullOrEmpty( folder ) )
			{
				Directory.CreateDirectory( folder );
			}
		}
		return m_Downloader.RequestDownload( remoteUrl, localFile, flags, callback );
	}

	public bool Cancel( long downloadID )
	{
		return m_Downloader.Cancel( downloadID );
	}

	public void GetStatus( long downloadID, out DownloadStatus status )
	{
		m_Downloader.GetStatus( downloadID, out status );
	}

	public long GetDownloadIDForURL( string url )
	{
		return m_Downloader.GetDownloadIDForURL( url );
	}

	public void Shutdown()
	{
		m_Downloader.Shutdown();
	}
}

using System.IO;
using UnityEngine;

namespace leash.core.assetbundles
{
	/// <summary>
	/// Reads the files packed in the app. On Android Application.dataPath is the .apk, whose assets/ folder holds the
	/// streaming assets, so a path under dataPath is looked up in Application.streamingAssetsPath.
	/// </summary>
	public static class AssetStream
	{
		public static bool FileExists( string basePath, string relativePath )
		{
			return File.Exists( Path.Combine( Root( basePath ), relativePath ) );
		}

		/// <summary>
		/// The files directly in the folder; none when it does not exist.
		/// </summary>
		public static string[] GetFiles( string basePath, string relativePath )
		{
			string folder = Path.Combine( Root( basePath ), relativePath );
			return Directory.Exists( folder ) ? Directory.GetFiles( folder ) : new string[0];
		}

		private static string Root( string basePath )
		{
			return basePath == Application.dataPath ? Application.streamingAssetsPath : basePath;
		}
	}
}

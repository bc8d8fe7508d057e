using System.Collections;
using System.IO;

namespace leash.game.assetbundlesystem
{
	public partial class AssetBundleSystem
	{
		/// <summary>
		/// Deletes the cached files that none of the manifests names any more (older versions of bundles and movies);
		/// the downloaded manifests themselves stay.
		/// </summary>
		private void CleanUpOldCache( Hashtable[] manifests )
		{
			string cachePath = DLCCache.CachePath;
			if ( !Directory.Exists( cachePath ) )
			{
				return;
			}

			foreach ( string file in Directory.GetFiles( cachePath ) )
			{
				string fileName = Path.GetFileName( file );
				if ( fileName.StartsWith( kManifestFilename ) )
				{
					continue;
				}

				bool inUse = false;
				foreach ( Hashtable manifest in manifests )
				{
					foreach ( ManifestEntry entry in manifest.Values )
					{
						if ( Path.GetFileName( m_dlcCache.GetFilePath( entry, DLCCache.FilePathType.ForceCachePath ) ) == fileName )
						{
							inUse = true;
							break;
						}
					}
					if ( inUse )
					{
						break;
					}
				}

				if ( !inUse )
				{
					Log.Info( "CleanUpOldCache", "Deleting {0}", fileName );
					File.Delete( file );
				}
			}
		}
	}
}

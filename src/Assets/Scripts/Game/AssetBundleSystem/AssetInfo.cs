namespace leash.core.assetbundles
{
	/// <summary>
	/// Where an asset of ResourceManagerManifest lives: its path (under a Resources folder when it ships in the app)
	/// and, for downloadable content, the bundle that holds it.
	/// </summary>
	public class AssetInfo
	{
		public string AssetName;
		public string AssetPath;
		public string BundleName;
	}
}

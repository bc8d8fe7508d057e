using leash.core.subsystems;

namespace leash.game.assetbundles
{
	/// <summary>
	/// Holds the start-up (behind the loading bar) until the start-up asset bundles are downloaded.
	/// </summary>
	public interface IAssetBundleDownloader : ISubsystem
	{
	}
}

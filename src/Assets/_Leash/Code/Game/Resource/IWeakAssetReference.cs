/*
 * Refers to an asset by GUID and name, with its loaded object.
 */
namespace leash.game.resourcemanager
{
	public interface IWeakAssetReference
	{
		string GUID { get; }

		string AssetName { get; }

		UnityEngine.Object LoadedObject { get; }
	}
}

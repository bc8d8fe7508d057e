/*
 * Art event kinds: enable, disable, or a change of sorting layer.
 */
namespace leash.game.effects
{
	public enum ArtEventType
	{
		Enable,
		Disable,
		SortingLayerChange,
	}
}

/*
 * Quality levels: auto at 0, then verylow, low and normal.
 */
namespace leash.game
{
	public enum eQuality
	{
		auto = 0,
		verylow,
		low,
		normal
	}
}

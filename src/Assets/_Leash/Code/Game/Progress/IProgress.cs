/*
 * Exposes a single value, the maximum level number maxLevelNum.
 */
namespace leash.game.progress
{
	public interface IProgress
	{
		int maxLevelNum { get; }
	}
}

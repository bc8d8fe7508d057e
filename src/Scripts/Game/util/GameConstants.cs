/*
 * Holds shared game constants; kLastFTUELevel is fixed at 15.
 */
namespace leash.game.util
{
	public static class GameConstants
	{
		public const int 	kLastFTUELevel 			= 15;
	}
}

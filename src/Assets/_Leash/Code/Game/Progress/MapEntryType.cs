/*
 * How the map was entered: by default, after a win, after a loss, or on game over.
 */
namespace leash.game.progress
{
	public enum MapEntryType
	{
		Default,
		OnWin,
		OnLose,
		GameOver
	}
}

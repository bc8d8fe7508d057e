namespace leash.game.progress
{
    /// <summary>
    /// When we should maybe update some unlock status.
    /// </summary>
	public class UnlockLevelsEvent : ZGameEvent
	{
	}
}

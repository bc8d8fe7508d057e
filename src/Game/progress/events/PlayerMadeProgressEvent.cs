namespace leash.game.progress
{
    /// <summary>
    /// Event for when user made progress
    /// </summary>
	public class PlayerMadeProgressEvent : ZGameEvent
	{
	}
}

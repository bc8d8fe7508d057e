namespace leash.game.progress
{
	/// <summary>
	/// Event for when lives are updated - used for hud updating.
	/// </summary>
	public class LivesUpdatedEvent : ZGameEvent
	{
	}
}

namespace leash.game.progress
{
	/// <summary>
	/// Event for when user level is upgraded
	/// </summary>
	public class UserProgressUpdatedEvent : ZGameEvent
	{
	}
}

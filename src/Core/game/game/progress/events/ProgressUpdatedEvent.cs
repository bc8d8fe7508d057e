namespace leash.game.progress
{
	/// <summary>
	/// General progression event
	/// </summary>
	public class ProgressUpdatedEvent : ZGameEvent
	{
	}
}

namespace leash.game.progress
{
	// Event fired when app config is updated
	public class AppConfigUpdatedEvent : ZGameEvent
	{
	}
}

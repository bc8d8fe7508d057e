namespace leash.core.config
{
	/// <summary>
	/// Fired when the cached game config data has changed.
	/// </summary>
	public class GameConfigUpdatedEvent : ZGameEvent
	{
	}
}

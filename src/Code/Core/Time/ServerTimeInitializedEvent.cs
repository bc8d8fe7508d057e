namespace leash.core.time
{
	/// <summary>
	/// Raised when the server time becomes known (see TimeManager.HasServerTime).
	/// </summary>
	public class ServerTimeInitializedEvent : ZGameEvent
	{
	}
}

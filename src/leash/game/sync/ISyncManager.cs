using leash.core.subsystems;

namespace leash.game.sync
{
	/// <summary>
	/// Keeps the player's Facebook data fresh: refreshes it on sign-in and then every few minutes.
	/// </summary>
	public interface ISyncManager : ISubsystem
	{
	}
}

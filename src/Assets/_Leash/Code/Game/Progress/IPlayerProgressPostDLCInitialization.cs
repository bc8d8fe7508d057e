using leash.core.subsystems;

namespace leash.game.progress
{
	/// <summary>
	/// Finishes the player's progress once the game's content (level assets) can be loaded.
	/// </summary>
	public interface IPlayerProgressPostDLCInitialization : ISubsystem
	{
	}
}

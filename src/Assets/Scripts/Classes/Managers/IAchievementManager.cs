using leash.core.subsystems;

namespace leash.game.achievements
{
	/// <summary>
	/// The subsystem that reports social achievements (friends playing) as Facebook updates.
	/// </summary>
	public interface IAchievementManager : ISubsystem
	{
	}
}

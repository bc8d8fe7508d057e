/*
 * Closes MonobehaviorSubsystemContainerSingleton over itself and adds no members of its own.
 */
namespace leash.core.subsystems
{
	public class GameSystems : MonobehaviorSubsystemContainerSingleton<GameSystems>
	{
	}
}

/*
 * Internal subsystem exposing the Powerups database as PowerupsDB.
 */
using leash.core.subsystems;

namespace leash.game.powerups
{
	internal interface IPowerupDefinitionManager : ISubsystem
	{
		Powerups PowerupsDB { get; }
	}
}

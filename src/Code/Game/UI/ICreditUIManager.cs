/*
 * Internal subsystem with a single call, Surface.
 */
using leash.core.subsystems;

namespace leash.game.ui
{
	internal interface ICreditUIManager : ISubsystem
	{
		void Surface();
	}
}

/*
 * Subsystem exposing the current UserSession through Session.
 */
using leash.core.subsystems;

namespace leash.core.network
{
	public interface IAuthenticationManager : ISubsystem
	{
		UserSession Session { get; }
	}
}

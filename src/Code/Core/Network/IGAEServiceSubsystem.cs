/*
 * Subsystem exposing the remote app configuration as a RemoteAppConfigDTO.
 */
using leash.core.config.model;
using leash.core.subsystems;

namespace leash.core.network
{
	public interface IGAEServiceSubsystem : ISubsystem
	{
		RemoteAppConfigDTO AppConfig { get; }
	}
}

using leash.core.subsystems;

namespace leash.core.threading
{
	public interface ISamiteSubsystem : ISamite, ISubsystem
	{
	}
}

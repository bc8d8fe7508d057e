/*
 * Initialization states, where None is the default value 0.
 */
namespace leash.core.subsystems
{
	public enum InitializeResult
	{
		None,
		InProgress,
		Success,
		Failure,
	}
}

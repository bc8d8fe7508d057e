/*
 * Error categories with fixed values: Connectivity is 0 and Gameplay is 1.
 */
namespace leash.core.logging
{
	public enum ErrorType
	{
		Connectivity = 0,
		Gameplay = 1,
	}
}

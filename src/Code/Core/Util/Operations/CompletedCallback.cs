/*
 * Callback delegate reporting whether an operation succeeded.
 */
namespace leash.core.util.operations
{
	public delegate void CompletedCallback(bool success);
}

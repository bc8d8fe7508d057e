/*
 * Recipient filter for sending app requests, either None or AppNonUsers.
 */
namespace leash.core.facebook
{
	public enum SendAppRequestFilter
	{
		None,
		AppNonUsers,
	}
}

/*
 * Callback delegate that reports an app invite's outcome as a Status value.
 */
namespace leash.core.facebook
{
	public delegate void AppInviteCallback(Status status);
}

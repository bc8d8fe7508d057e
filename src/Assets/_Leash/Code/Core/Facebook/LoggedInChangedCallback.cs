/*
 * Callback delegate that receives the new logged-in state as a bool.
 */
namespace leash.core.facebook
{
	public delegate void LoggedInChangedCallback(bool loggedIn);
}

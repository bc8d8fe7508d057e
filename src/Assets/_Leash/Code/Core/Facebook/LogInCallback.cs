/*
 * Callback delegate that receives the LogInResult of a login attempt.
 */
namespace leash.core.facebook
{
	public delegate void LogInCallback(LogInResult result);
}

/*
 * Callback delegate that is handed the IFacebookManager whose update started.
 */
namespace leash.core.facebook
{
	public delegate void UpdateStartedCallback(IFacebookManager manager);
}

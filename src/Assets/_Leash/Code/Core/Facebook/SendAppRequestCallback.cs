/*
 * Callback delegate that receives the SendAppRequestResult of sending an app request.
 */
namespace leash.core.facebook
{
	public delegate void SendAppRequestCallback(SendAppRequestResult result);
}

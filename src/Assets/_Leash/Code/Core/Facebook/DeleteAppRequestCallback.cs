/*
 * Callback delegate reporting, as one bool, whether deleting an app request succeeded.
 */
namespace leash.core.facebook
{
	public delegate void DeleteAppRequestCallback(bool success);
}

/*
 * Callback delegate that receives the UpdateResult of a Facebook update.
 */
namespace leash.core.facebook
{
	public delegate void UpdatedCallback(UpdateResult result);
}

/*
 * Purchase lifecycle states, where NotStarted is the default value 0.
 */
namespace leash.core.iap 
{
	public enum PurchaseStatus
	{
		NotStarted,
		Completed,
		CompletedAsync,
		Initiated,
		Failed,
		Canceled
	}
}

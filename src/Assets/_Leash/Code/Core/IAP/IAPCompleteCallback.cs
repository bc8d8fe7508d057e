/*
 * Callback delegate reporting purchase success and the total price in cents.
 */
namespace leash.core.iap
{
	public delegate void IAPCompleteCallback(bool bSuccess, int nTotalPurchaseCents);
}

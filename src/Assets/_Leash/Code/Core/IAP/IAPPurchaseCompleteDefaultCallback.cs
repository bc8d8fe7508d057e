/*
 * Default purchase-complete callback that receives the InAppPurchaseProduct concerned.
 */
namespace leash.core.iap
{
	public delegate void IAPPurchaseCompleteDefaultCallback(InAppPurchaseProduct product);
}

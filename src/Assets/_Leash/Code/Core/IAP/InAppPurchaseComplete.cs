/*
 * Callback delegate that receives the purchase and a flag for an item purchase failure.
 */
namespace leash.core.iap
{
    public delegate void InAppPurchaseComplete(InAppPurchase purchase, bool puchaseItemFailure);
}

/*
 * Declares the in-app purchase subsystem: a product list with lookups by identifier or Google id,
 * purchases through PurchaseIAP with IsPurchasing as a status check, and recovery of transactions
 * at startup. It also covers local price and item lookup in the Nimble catalog by SKU, a default
 * completion callback, and a queue of bundled gifts that callers peek, check and mark as accepted.
 */
using System.Collections.Generic;
using leash.core.subsystems;

namespace leash.core.iap
{
    public interface IIAPManager : ISubsystem
    {
        List<InAppPurchaseProduct> IAPProducts { get; }

		InAppPurchaseProduct GetIAPProduct(string sIdentifier);

        InAppPurchaseProduct GetIAPProductFromGoogleId(string googleId);

		//updates the transaction status and the callback manager
		void RecoverTransactionsAtStartup();

		bool IsPurchasing();

		void PurchaseIAP(string sIdentifier, IAPCompleteCallback callback);

        bool TryGetNimbleCatalogItemLocalPrice(string productSku, out string localPrice);

        NimbleCatalogItem TryGetNimbleCatalogItem(string productSku);

        void SetDefaultIAPPurchaseCompleteCallback(IAPPurchaseCompleteDefaultCallback callback);

        void QueueBundledGift(List<BundledGift> pGiftBundle, bool bFromLoad = false);

        bool CanAcceptBundledGift(List<BundledGift> pGiftBundle);

        bool BundledGiftAccepted(List<BundledGift> pGiftBundle);

        List<BundledGift> PeekNextBundledGift();
    }
}

using leash.core.subsystems;
using leash.core.wallet.mtx;
using leash.core.wallet.mtx.models;

namespace leash.core.iap
{
    /// <summary>
    /// Purchases run PurchaseItem or ResumeTransaction, then ItemGranted, then FinalizeTransaction;
    /// each step returns a NimbleBridge_Error.
    /// </summary>
    public interface INimble : ISubsystem
    {
        /// <summary>
        /// The listener is IDisposable, so its user should dispose it once done listening.
        /// </summary>
        INimbleListener MakeListener();

        /**
         * Grant an item to the current user.
         *
         * @param sku The SKU the user should be receiving.
         * @param receiptCallback Callback when the Transaction object has been returned with token.
         * @param purchaseCallback Callback when the item was successfully purchased.
         *
         * @return MTX Bridge Error Codes
         */
        NimbleBridge_Error PurchaseItem (string sku, NimbleTransactionCallback receiptCallback, NimbleTransactionCallback purchaseCallback);
        /**
         * Continue a transaction for a user who has an item which has yet to be granted.
         *
         * @param transactionId The transaction ID of the transaction to be continued.
         * @param receiptCallback Callback when the Transaction object has been returned with token
         * @param purchaseCallback Callback when the item was successfully purchased
         * @param itemGrantedCallback Callback when the item has been successfully granted
         * @param finalizeCallback Callback when the transaction has been completed
         *
         * @return MTX Bridge Error Codes
         */
        NimbleBridge_Error ResumeTransaction(string transactionId, NimbleTransactionCallback receiptCallback, NimbleTransactionCallback purchaseCallback, NimbleTransactionCallback itemGrantedCallback, NimbleTransactionCallback finalizeCallback);
        /**
         * Notify Nimble that a consumable or vgood was granted to a user
         *
         * @param transactionId The transaction ID in which the item was purchased
         * @param callback Callback to trigger when the server has ACKed the grant
         * @param itemType The type of item (vgood or consumable) to be granted
         *
         * @return MTX Bridege Error Code
         */
        NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type itemType, NimbleTransactionCallback callback);
        /**
         * Finish a transaction for a given user
         *
         * @param transactionId The transaction ID in which the item was purchased
         * @param callback Callback to trigger when the tranasction has finished
         *
         * @return MTX Bridge Error Code
         */
        NimbleBridge_Error FinalizeTransaction(string transactionId, NimbleTransactionCallback callback);

        /// <summary>
        /// Builds a receipt from the transaction together with its matching catalog product.
        /// </summary>
        IMtxReceipt GetReceipt(INimbleTransaction transaction, InAppPurchaseProduct iapProduct);
        /// <summary>
        /// Asynchronous in form: the verification result arrives through onComplete, not as a
        /// return value.
        /// </summary>
        void VerifyReceipt(IMtxReceipt receipt, System.Action<MtxVerificationResult> onComplete);
    }
}

/*
 * Builds a platform receipt object from a completed store transaction so the receipt can be sent
 * for verification. GetReceipt calls GetAndroidReceipt, which carries
 * Conditional("UNITY_ANDROID"); in builds without that symbol the call is removed and GetReceipt
 * returns null. Each builder fills the receipt through its ref parameter only when the transaction
 * supplies everything it needs. Otherwise the builder logs the reason and leaves the receipt null.
 */
using System.Diagnostics;
using leash.core.iap;
using leash.core.logging;
using leash.core.wallet.mtx.models;

public static class NimbleMtxUtilities
{
    /// <summary>
    /// Key in the transaction's additional-info table that holds the store-side transaction ID an
    /// Apple receipt needs.
    /// </summary>
    private const string NIMBLE_MTX_TRANSACTION_KEY_SK_TRANSACTION_ID = "storeKitTransactionId";

    private static LogEmitter s_logEmitter = new LogEmitter(LogGroups.Service, "NimbleMtxUtilities");
    private static LogEmitter Log
    {
        get { return s_logEmitter; }
    }

    public static IMtxReceipt GetReceipt(INimbleTransaction transaction, InAppPurchaseProduct iapProduct)
    {
        // Starts null, so a builder that is compiled out or fails leaves GetReceipt returning
        // null.
        IMtxReceipt receipt = null;

        // C# requires Conditional methods to return void, so the result comes back through the ref
        // parameter instead of a return value.
        GetAndroidReceipt(transaction, iapProduct, ref receipt);

        return receipt;
    }

    [Conditional("UNITY_IOS")]
    private static void GetIOSReceipt(INimbleTransaction transaction, InAppPurchaseProduct iapProduct, ref IMtxReceipt receipt)
    {
        // Without raw receipt data nothing is built and the receipt stays null.
        if (transaction.GetReceipt() == null)
        {
            Log.Warning("GetReceipt", "Receipt is null in Nimble MTX object");
            return;
        }

        //get the skTransactionId
        var additionalInfoTable = transaction.GetAdditionalInfoDictionary();
        if (additionalInfoTable != null)
        {
            if (additionalInfoTable.ContainsKey(NIMBLE_MTX_TRANSACTION_KEY_SK_TRANSACTION_ID))
            {
                var skTransactionId = (string)additionalInfoTable[NIMBLE_MTX_TRANSACTION_KEY_SK_TRANSACTION_ID];
                Log.Info("GetReceipt", "transactionId: {0}", skTransactionId);
                // The Apple receipt pairs the raw receipt with the store transaction ID taken from
                // additional info, not with GetTransactionId.
                receipt = new AppleReceipt
                    {
                        TransactionId = skTransactionId,
                        ProductId = transaction.GetItemSku(),
                        Receipt = transaction.GetReceipt()
                    };
                return;
            }
            else
            {
                Log.Warning("GetReceipt", "additionalInfo object does not contain transaction ID key: {0}", NIMBLE_MTX_TRANSACTION_KEY_SK_TRANSACTION_ID);
            }
        }
        else
        {
            Log.Warning("GetReceipt", "Could not deserialize Hashtable from Nimble MTX additional info");
        }

        Log.Error("GetReceipt", "Could not create a iOS receipt from Nimble MTX transaction");
    }

    [Conditional("UNITY_ANDROID")]
    private static void GetAndroidReceipt(INimbleTransaction transaction, InAppPurchaseProduct iapProduct, ref IMtxReceipt receipt)
    {

        if (transaction.GetReceipt() == null)
        {
            Log.Warning("GetReceipt", "Receipt is null in Nimble MTX object");
            return;
        }

        //get the SignedData
        var additionalInfoTable = transaction.GetAdditionalInfoDictionary();
        // The table is logged before the null check, so this line appears whether or not the table
        // exists.
        Log.Info("GetReceipt", "Nimble MTX Additional Info: {0}", MiniJSON.Json.Serialize(additionalInfoTable));
        if (additionalInfoTable != null)
        {
            if (additionalInfoTable.ContainsKey("purchaseData"))
            {
                var signedData = (string)additionalInfoTable["purchaseData"];
                if (!string.IsNullOrEmpty(signedData))
                {
                    // Built only when purchaseData is a non-empty string. That string becomes
                    // SignedData, and the transaction's receipt string fills both Receipt and
                    // Signature.
                    receipt = new GoogleReceipt
                        {
                            TransactionId = transaction.GetTransactionId(),
                            ProductId = transaction.GetItemSku(),
                            Receipt = transaction.GetReceipt(),
                            SignedData = signedData,
                            Signature = transaction.GetReceipt()
                        };
                    return;
                }
                else
                {
                    Log.Warning("GetReceipt", "purchaseData property was null or empty");
                }
            }
            else
            {
                Log.Warning("GetReceipt", "purchaseData property was missing from Nimble MTX additionalInfo JSON object");
            }
        }
        else
        {
            Log.Warning("GetReceipt", "Could not deserialize Hashtable from Nimble MTX additional info");
        }


        Log.Error("GetReceipt", "Could not create a Google receipt from Nimble MTX transaction");
    }

    [Conditional("UNITY_EDITOR")]
    private static void GetEditorReceipt(INimbleTransaction transaction, InAppPurchaseProduct iapProduct, ref IMtxReceipt receipt)
    {
        // Takes the product ID from iapProduct.Google_ID and a new GUID as the transaction ID, so
        // each call yields a distinct ID.
        receipt =  new DebugReceipt
            {
                ProductId = iapProduct.Google_ID,
                Receipt = transaction.GetReceipt(),
                TransactionId = System.Guid.NewGuid().ToString()
            };
    }

    [Conditional("UNITY_STANDALONE")]
    private static void GetStandaloneReceipt(INimbleTransaction transaction, InAppPurchaseProduct iapProduct, ref IMtxReceipt receipt)
    {
        // Leaves the receipt untouched, so it stays null from GetReceipt's initialisation.
        Log.Warning("GetReceipt", "GetReceipt is not implemented on this platform");
    }
}

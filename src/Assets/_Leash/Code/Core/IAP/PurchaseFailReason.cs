/*
 * Lists reasons a purchase can fail, from Unknown, the default value 0, through
 * SupersededTransaction.
 */
namespace leash.core.iap
{
	public enum PurchaseFailReason
	{
		Unknown,
		Canceled,
		Offline,
		NotAvailable,
		ProductsNotRetrievedYet,
		ProductRetrievalFailed,
		PendingTransactions,
		ItemAlreadyOwned,
		VerificationError,
		TransactionDeferred,
		UnrecognizedTransaction,
		ItemNotOwned,
		NonCriticalInterruption,
		NotResumable,
		SupersededTransaction
	}
}

/*
 * Carries the outcome of one wallet transaction to callers, with Success derived from Error and
 * the three currency changes taken from the server reply.
 */
namespace leash.core.wallet.common.models
{
    public class WalletTransactionResult
    {
        /// <summary>
        /// None is the first member and so the default value, which means a freshly built result
        /// counts as successful until Error is set.
        /// </summary>
        public enum TransactionError
        {
            None,
            InsufficientBalance,
            InvalidTransaction,
            InvalidSession,
            UserIneligibleForAward,
            Unknown,
            NetworkFailure,
        }

        public string ItemId { get; set; }
        public int BalanceChange { get; set; }
        public int TrueCurrencyChange { get; set; }
        public int GrindCurrencyChange { get; set; }
        public TransactionError Error { get; set; }

        public bool Success
        {
            get { return Error == TransactionError.None; }
        }

        public int CurrencyAmountShortage { get; set; }
        
        /// <summary>
        /// Only three server codes have a matching client error. ReceiptDuplicate, ReceiptInvalid,
        /// ValidationUnavailable and any unlisted number all map to Unknown.
        /// </summary>
        public static TransactionError MapServerError(ServerValidationError.ErrorCode errorCode)
        {
            switch (errorCode)
            {
                case ServerValidationError.ErrorCode.InsufficientBalance:
                    return TransactionError.InsufficientBalance;
                case ServerValidationError.ErrorCode.InvalidTransactionRequest:
                    return TransactionError.InvalidTransaction;
                case ServerValidationError.ErrorCode.UserIneligibleForAward:
                    return TransactionError.UserIneligibleForAward;
                default:
                    return TransactionError.Unknown;
            }                  
        }

        /// <summary>
        /// Copies every stored property; Success follows on its own because it is computed from
        /// Error.
        /// </summary>
        public void CopyValues(WalletTransactionResult otherResult)
		{
			ItemId = otherResult.ItemId;
			BalanceChange = otherResult.BalanceChange;
			TrueCurrencyChange = otherResult.TrueCurrencyChange;
			GrindCurrencyChange = otherResult.GrindCurrencyChange;
			Error = otherResult.Error;
			CurrencyAmountShortage = otherResult.CurrencyAmountShortage;
        }
    }
}

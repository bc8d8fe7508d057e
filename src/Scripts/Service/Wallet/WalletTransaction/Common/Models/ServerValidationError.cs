/*
 * Holds the error a wallet server reports. WalletTransactionManager fills it from the response's
 * error object and maps Code to a client-side TransactionError.
 */
namespace leash.core.wallet.common.models
{
    public class ServerValidationError
    {
        /// <summary>
        /// Values equal the server's numeric code field.
        /// </summary>
        public enum ErrorCode
        {
            ReceiptDuplicate = 11,
            ReceiptInvalid = 12,
            ValidationUnavailable = 13,
            InsufficientBalance = 14,
            InvalidTransactionRequest = 15,
            UserIneligibleForAward = 16,
        }

        public ServerValidationError.ErrorCode Code { get; set; }
        public string Description { get; set; }
        public string Message { get; set; }
        public string ExceptionDetails { get; set; }

    }
}

using leash.core.wallet.common.models;

namespace leash.core.wallet.mtx.models
{
    /// <summary>
    /// Result passed to VerifyReceipt callers. NewBalance and BalanceChange are set only on success
    /// and stay 0 otherwise.
    /// </summary>
    public class MtxVerificationResult
    {
        /// <summary>
        /// Gets or sets the user's new balance of game currency
        /// </summary>
        public int NewBalance { get; set; }

        /// <summary>
        /// Gets or sets the user's balance change of game currency
        /// </summary>
        public int BalanceChange { get; set; }
        
        /// <summary>
        /// Gets or sets the error type
        /// </summary>
        public VerificationError Error { get; set; }

        /// <summary>
        /// Gets whether the transaction was successful
        /// </summary>
        public bool Success
        {
            // Depends on Error alone. None is 0, so a result whose Error was never set counts as a
            // success.
            get { return Error == VerificationError.None; }
        }

        /// <summary>
        /// Any server code not listed here maps to Unknown.
        /// </summary>
        public static VerificationError MapServerError(ServerValidationError.ErrorCode errorCode)
        {
            switch (errorCode)
            {
                case ServerValidationError.ErrorCode.ReceiptDuplicate:
                    return VerificationError.DuplicateReceipt;
                case ServerValidationError.ErrorCode.ReceiptInvalid:
                    return VerificationError.InvalidReceipt;
                case ServerValidationError.ErrorCode.ValidationUnavailable:
                    return VerificationError.VerificationUnavailable;
                default:
                    return VerificationError.Unknown;
            }
        }

        /// <summary>
        /// Used to identify the type of verification error that prevented the transaction from completing WalletBalance verification and coins delivery.
        /// </summary>
        public enum VerificationError
        {
            /// <summary>
            /// No error; transaction succeeded
            /// </summary>
            None = 0,
            
            /// <summary>
            /// Duplicate receipt
            /// </summary>
            DuplicateReceipt,

            /// <summary>
            /// Invalid receipt
            /// </summary>
            InvalidReceipt,

            /// <summary>
            /// Server can't verify receipt
            /// </summary>
            VerificationUnavailable,
            
            /// <summary>
            /// Invalid or empty user session
            /// </summary>
            InvalidSession,

            /// <summary>
            /// Unknown/unfound error
            /// </summary>
            Unknown,
        }
    }
}

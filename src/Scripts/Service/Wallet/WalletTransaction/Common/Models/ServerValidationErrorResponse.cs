/*
 * Wraps a single ServerValidationError as its Error property.
 */
namespace leash.core.wallet.common.models
{
    public class ServerValidationErrorResponse
    {
        public ServerValidationError Error { get; set; }
    }
}

/// <summary>
/// NimbleMtxUtilities sets Signature to the Nimble receipt string and SignedData from purchaseData.
/// </summary>
public class GoogleReceipt : IMtxReceipt
{
    /// <summary>
    /// Gets or sets the nimble MTX transaction id
    /// </summary>
    public string TransactionId { get; set; }

    /// <summary>
    /// Gets or sets the Google JSON receipt
    /// </summary>
    public string Receipt { get; set; }

    /// <summary>
    /// Gets the Google product Id
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Gets or sets the Google signed data
    /// </summary>
    public string SignedData { get; set; }

    /// <summary>
    /// Gets or sets the Google signature
    /// </summary>
    public string Signature { get; set; }
}

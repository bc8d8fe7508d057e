/// <summary>
/// IMtxReceipt - interface for a real or adapted receipt
/// </summary>
public interface IMtxReceipt
{
    /// <summary>
    /// All three are read-write strings, so adapters can fill them in.
    /// </summary>
    string TransactionId { get; set; }
    string Receipt { get; set; }
    string ProductId { get; set; }
}

/// <summary>
/// Holds a debug purchase's transaction id, receipt and product id as an IMtxReceipt.
/// </summary>
public class DebugReceipt : IMtxReceipt
{
    public string TransactionId { get; set; }
    public string Receipt { get; set; }
    public string ProductId { get; set; }
}

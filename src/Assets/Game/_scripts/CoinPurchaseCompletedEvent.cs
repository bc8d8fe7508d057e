/// <summary>
/// Event carrying the transaction id, product id and result object of a finished coin purchase.
/// </summary>
public class CoinPurchaseCompletedEvent : ZGameEvent
{
	public readonly string TransactionId;

	public readonly string ProductId;

	public readonly CPurchaseResult Result;

	public CoinPurchaseCompletedEvent(string transactionId, string productId, CPurchaseResult result)
	{
		TransactionId = transactionId;
		ProductId = productId;
		Result = result;
	}
}

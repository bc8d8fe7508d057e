/// <summary>
/// The outcome of a coin purchase made through CoinPurchaseProducts.
/// </summary>
public class CPurchaseResult
{
	public string PurchaseId;

	public CoinPurchaseProducts.PurchaseResult m_oPurchaseResult = CoinPurchaseProducts.PurchaseResult.InvalidID;

	public int m_nTotalPurchaseCents;
}

/// <summary>
/// Raised when the player earns or buys coins.
/// </summary>
public class CoinsEarnedEvent : ZGameEvent
{
	public int m_CoinsEarned;
	public bool m_IsPurchased;

	public CoinsEarnedEvent(int nCoinsEarned, bool bIsPurchased)
	{
		m_CoinsEarned = nCoinsEarned;
		m_IsPurchased = bIsPurchased;
	}
}

namespace MatchThree
{
	/// <summary>
	/// The two cells of the player's swap.
	/// </summary>
	public class CSwapInfo
	{
		public CRPair m_oSwapFrom;
		public CRPair m_oSwapTo;

		public CSwapInfo(CRPair crFrom, CRPair crTo)
		{
			m_oSwapFrom = crFrom;
			m_oSwapTo = crTo;
		}
	}
}

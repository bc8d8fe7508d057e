namespace MatchThree
{
	/// <summary>
	/// The shape of a match. Ordered from the weakest to the strongest: CBoardAnalyzer and
	/// RandomizedFillHandler rank matches by this value.
	/// </summary>
	public enum EMatchType
	{
		None,
		Match_3,
		Match_4_Row,
		Match_4_Col,
		Match_T,
		Match_L,
		Match_U,
		Match_Square,
		Match_Wedge,
		Match_Q,
		Match_Q_Long_H,
		Match_Q_Long_V,
		Match_P_Long,
		Match_5,
		Match_5_Plus
	}
}

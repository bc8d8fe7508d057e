/// <summary>
/// Raised when a match creates a special piece.
/// </summary>
public class CreateSpecialPieceEvent : ZGameEvent
{
	public MatchThree.EMatchType m_eType;

	public CreateSpecialPieceEvent(MatchThree.EMatchType eType)
	{
		m_eType = eType;
	}
}

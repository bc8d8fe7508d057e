/// <summary>
/// Raised when a combo (special) piece is created.
/// </summary>
public class ComboCreatedEvent : ZGameEvent
{
	public PuzzlePieceMod.eTypes m_eType;

	public ComboCreatedEvent(PuzzlePieceMod.eTypes eType)
	{
		m_eType = eType;
	}
}

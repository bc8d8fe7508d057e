/// <summary>
/// Raised when a combo (special) piece goes off.
/// </summary>
public class ComboExecutedEvent : ZGameEvent
{
	public PuzzlePieceMod.eTypes m_eType;

	public ComboExecutedEvent(PuzzlePieceMod.eTypes eType)
	{
		m_eType = eType;
	}
}

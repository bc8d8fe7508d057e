/// <summary>
/// Raised when the player selects or swaps a puzzle piece.
/// </summary>
public class PieceSelectionEvent : ZGameEvent
{
	public enum EType
	{
		selected,
		swap,
		swapReturn,
		failed
	}

	public EType type;
	public PuzzlePiece PuzzlePiece;

	public PieceSelectionEvent(EType eType, PuzzlePiece pp)
	{
		type = eType;
		PuzzlePiece = pp;
	}
}

/// <summary>
/// Raised when the player touches a board cell.
/// </summary>
public class CellSelectionEvent : ZGameEvent
{
	public CRPair Coord;

	public CellSelectionEvent(CRPair cr)
	{
		Coord = cr;
	}
}

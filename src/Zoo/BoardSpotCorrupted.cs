/// <summary>
/// A board spot whose piece is corrupted: a shuffle cannot move it, so when shuffles fail to find a move the
/// puzzle teleports the corruption away (Puzzle.MatchThree_crShuffle) and RemoveCorruption frees the spot.
/// </summary>
public class BoardSpotCorrupted : BoardSpot
{
	public BoardSpotCorrupted(CRPair cr, BoardModsAndPiece boardModsAndPiece, PuzzleLevel.CellMods cellOverride)
		: base(cr, boardModsAndPiece, cellOverride)
	{
		IsCorrupted = true;
	}

	public bool IsCorrupted { get; private set; }

	public void RemoveCorruption()
	{
		IsCorrupted = false;
	}
}

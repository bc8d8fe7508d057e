/// <summary>
/// One segment of a viper on the board (its head or a piece of its body): the board spot it holds.
/// </summary>
public class ViperObject
{
	public ViperObject(BoardSpot boardSpot)
	{
		BoardSpot = boardSpot;
	}

	public BoardSpot BoardSpot { get; set; }
}

using System.Text;

/// <summary>
/// The text that the debug HUD pages write in each corner of the screen on an update.
/// </summary>
public class DebugHUDData
{
	public StringBuilder TopLeft { get; private set; }

	public StringBuilder TopRight { get; private set; }

	public StringBuilder BottomLeft { get; private set; }

	public DebugHUDData()
	{
		TopLeft = new StringBuilder();
		TopRight = new StringBuilder();
		BottomLeft = new StringBuilder();
	}
}

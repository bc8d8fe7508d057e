/// <summary>
/// Raised when the player picks what to do after a round.
/// </summary>
public class SelectPlay : ZGameEvent
{
}

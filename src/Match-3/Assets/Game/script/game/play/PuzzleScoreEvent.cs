/// <summary>
/// Event carrying a single score value in a publicly settable property.
/// </summary>
public class PuzzleScoreEvent : ZGameEvent
{
    public PuzzleScoreEvent(int score)
    {
        Score = score;
    }

    public int Score { get; set; }
}

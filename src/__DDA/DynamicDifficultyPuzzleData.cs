/// <summary>
/// Immutable pair of seed and difficulty parsed from an advice response, used by online and control
/// setup.
/// </summary>
public class DynamicDifficultyPuzzleData
{
    public DynamicDifficultyPuzzleData(int seed, float Difficulty)
    {
        Seed = seed;
        this.Difficulty = Difficulty;
    }

    /* --- Properties --- */
    public int Seed
    {
        get;
        private set;
    }

    public float Difficulty
    {
        get;
        private set;
    }

}

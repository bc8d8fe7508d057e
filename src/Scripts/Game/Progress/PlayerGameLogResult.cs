namespace leash.game.progress
{
    // The value of PlayerGameLog.Result: 0 is a win
    public enum PlayerGameLogResult
    {
        Success = 0,
        Fail = 1
    }
}

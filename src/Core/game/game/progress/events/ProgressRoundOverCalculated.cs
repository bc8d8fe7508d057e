namespace leash.game.progress
{
    /// <summary>
    /// Event raised with the level runtime once round-over progress is calculated
    /// </summary>
    public class ProgressRoundOverCalculated : ZGameEvent
    {
        /// <summary>
        /// The level runtime whose round-over progress was just calculated; only the constructor
        /// sets it.
        /// </summary>
        public LevelRuntime m_LevelRuntime;
        public ProgressRoundOverCalculated( LevelRuntime levelRuntime )
        {
            m_LevelRuntime = levelRuntime;
        }
    }
}

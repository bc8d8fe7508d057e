/*
 * Counts completed puzzle moves and, once the given number has passed, stops listening and raises
 * ObjectiveRespawnPieceRequestEvent carrying itself; the end of the round stops it without a
 * request.
 */
using leash.core.logging;

/// <summary>
/// Carries the tracker whose move countdown ran out.
/// </summary>
public class ObjectiveRespawnPieceRequestEvent : ZGameEvent
{
    #region Private_Data

    public ObjectiveRespawnTracker m_RespawnTracker;
    #endregion // Private_Data

    public ObjectiveRespawnPieceRequestEvent(ObjectiveRespawnTracker respawnTracker)
    {
        m_RespawnTracker = respawnTracker;
    }

}

public class ObjectiveRespawnTracker
{
    #region Lifetime
    public ObjectiveRespawnTracker( int movesToWait )
    {
        Log.Info("ObjectiveRespawnTracker", "Waiting for {0} moves to respawn objective.", movesToWait);
        m_MovesToWait = movesToWait;
        m_EventBank = new ZEventBank();
        m_EventBank.Add
        (
            ZEventBank.Listener<PuzzleMoveCompleteEvent>( OnPuzzleMoveComplete ),
            ZEventBank.Listener<PuzzleRoundOverEvent>( OnPuzzleRoundOver )
        );
    }
    #endregion // Lifetime

    #region Private_Common
    static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "ObjectiveRespawnTracker");

    void Clear()
    {
        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Example: built with 2, the first move leaves 1 and the second reaches 0 and raises the
    /// event; a start of 0 or less raises it on the first move. The listeners are removed first, so
    /// the event fires only once.
    /// </summary>
    void OnPuzzleMoveComplete(PuzzleMoveCompleteEvent e)
    {
        if( --m_MovesToWait <= 0 )
        {
            Clear();
            ZEventSystem.Raise(new ObjectiveRespawnPieceRequestEvent(this));
        }
    }

    /// <summary>
    /// Ending the round drops the listeners without raising a request.
    /// </summary>
    void OnPuzzleRoundOver(PuzzleRoundOverEvent e)
    {
        Clear();
    }

    #endregion // Private_Common
    #region Private_Properties
    static LogEmitter Log
    { get { return s_LogEmitter; } }
    #endregion // Private_Properties

    #region Private_Data

    int m_MovesToWait;
    ZEventBank m_EventBank;
	#endregion // Private_Data
}

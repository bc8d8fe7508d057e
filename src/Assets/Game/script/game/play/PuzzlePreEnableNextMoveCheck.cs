/*
 * Tracks pending checks as a counter: Start increments it and requests a build, Finish decrements
 * it, and isDone holds only when the count is back at zero.
 */
using UnityEngine;

public class PuzzlePreEnableNextMoveCheckEvent : ZGameEvent
{
    public PuzzlePreEnableNextMoveCheckEvent()
    {
    }

    int m_nActive;

    public void Start()
    {
        cbBuild = true;

        ++m_nActive;
    }

    public void Finish()
    {
        --m_nActive;
    }

    public bool isDone 
    {
        get { return m_nActive == 0; }
    }

    public bool cbBuild { get; private set; }

    public void RequestBuild()
    {
        cbBuild = true;
    }
}

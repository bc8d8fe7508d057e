/*
 * Tracks a round's time limit against the seconds played, and raises itself on each change.
 * IncTimePlayed adds time only while unpaused, after first counting down any resume delay. BuyTime
 * and AdjustTimeLimit extend the limit unless DisableAdds has frozen it, and buying time lifts
 * that freeze.
 */
using UnityEngine;

public class PuzzleTimerEvent : ZGameEvent
{
    public PuzzleTimerEvent(PuzzleLevel puzzleLevel)
    {
        // Untimed levels get int.MaxValue so timedOut never trips; timed levels get a limit of at
        // least 1.
        AdjustTimeLimit(puzzleLevel.isTimed ? Mathf.Max(1, puzzleLevel.m_TimeLimit) : int.MaxValue);
    }

    //time played
    public int timePlayed { get; private set; }

    //time limit
    public int timeLimit { get; private set; }

    //time bought
    public int timeBought { get; private set; }
    public bool timeJustBought { get; private set; }

    public void BuyTime(int nSeconds)
    {
        timeJustBought = true;
        ++timeBought;
        disableAdds = false;

        AdjustTimeLimit(nSeconds);
    }

    public void AdjustTimeLimit(int nAdj)
    {
        if (!disableAdds)
        {
            timeLimit += nAdj;

            ZEventSystem.Raise(this);
        }

        // timeJustBought stays true only during the raise that BuyTime triggers.
        timeJustBought = false;
    }

    public void IncTimePlayed()
    {
        if (!pause)
        {
            // A delay of 2 skips two calls (2→1→0); on the third call the value drops to -1, is
            // reset to 0, and one second is counted.
            if (0 > --pauseResumeDelay)
            {
                pauseResumeDelay = 0;
                ++timePlayed;

                ZEventSystem.Raise(this);
            }
        }
    }

    public bool timedOut
    {
        get { return !pause && timePlayed >= timeLimit; }
    }
    public int timeLeft
    {
        get { return Mathf.Max(0, timeLimit - timePlayed); }
    }
    public float percentComplete
    {
        get { return Mathf.Clamp01(timePlayed / (float)timeLimit); }
    }

    //pause
    public bool pause { get; private set; }
    public int pauseResumeDelay { get; private set; }

    public void Pause()
    {
        pause = true;
    }

    public void PauseResume(int nResumeDelay = 0)
    {
        if (pause)
        {
            pauseResumeDelay = nResumeDelay;
            pause = false;
        }
    }

    //adds
    public bool disableAdds { get; private set; }

    public void DisableAdds()
    {
        disableAdds = true;
        // Freezing the limit at the current time makes timedOut true as soon as the timer is
        // unpaused.
        timeLimit = timePlayed;
    }
}

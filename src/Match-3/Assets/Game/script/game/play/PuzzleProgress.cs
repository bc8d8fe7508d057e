/*
 * Holds a round's running score and outcome flags, and raises itself through ZEventSystem after
 * each score change. AdjustScore updates score and, unless that is turned off, preRoundOverScore.
 * It then recomputes the fractional star level from the selected level's metadata and raises
 * StarEarnedEvent when the whole star count goes up. The round is over once noPossibleFail is set
 * or the goal is achieved. Separate counters keep totals of loops, looped pieces, coin value
 * spent, coins bought and grinded, and purchase cents.
 */
using UnityEngine;
using leash.core.subsystems;

public class PuzzleProgressEvent : ZGameEvent
{
    public enum RoundResult //recorded in log.  appending only!
    {
        Unknown,

        //game complete
        TrueWin,        //goal achieved
        NotTrueWin,     //moves ran out, but goal achieved in cleanup or by books or karate

        Loss,           //game complete w/ goal not achieved and no quit
        Quit,           //game ended by quit button hit (could have player lost if loss criteria so far)
        Abandon,        //game aborted, no quit call
        Retry
    }

    public enum GameResultPELBERIX
    {
        pass_level_up,
        pass_not_level_up,
        fail,
        abandon
    }

    public RoundResult m_RoundResult;
    public GameResultPELBERIX m_GameResultPELBERIX;  

    public bool forceSuccess;
    public bool forceEnd;

    //score
    CObfuscatedInt m_Score = 0;
    public int score 
    {
        get { return m_Score; }
        private set { m_Score = value; }
    }

    CObfuscatedInt m_PreRoundOverScore = 0;
    public int preRoundOverScore
    {
        get { return m_PreRoundOverScore; }
        private set { m_PreRoundOverScore = value; }
    }

    /// <summary>
    /// When this is false, later score adjustments still change score but leave preRoundOverScore
    /// where it is.
    /// </summary>
    public bool addScoresToPreRoundOverScore = true;

    public bool RoundWasWin { get { return m_RoundResult == RoundResult.TrueWin || m_RoundResult == RoundResult.NotTrueWin; } }

    public int scoreChange { get; private set; }
    public int scoreGoal { get { return Puzzle.get.puzzleLevelData.scoreGoal; } }

    //star level
    public float starLevel { get; private set; }

    public void AdjustScore(int nAdj)
    {
        AchievementTracker.Instance.UpdateScoreAchievements(nAdj);

        score += nAdj;

        if (addScoresToPreRoundOverScore)
        {
            m_PreRoundOverScore += nAdj;
        }

        scoreChange = nAdj;

        // The integer part is the star count, so moving from 1.8 to 2.1 raises StarEarnedEvent(2),
        // while a jump from 0.5 to 2.3 raises a single event, for 2.
        float newStarLevel = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.Metadata.CalculateStarLevel(score);
        int newStarCount = (int)newStarLevel;
        if (newStarCount > (int)starLevel)
        {
            ZEventSystem.Raise(new StarEarnedEvent(newStarCount));
        }
        starLevel = newStarLevel;

        // Raised after score and starLevel are updated, so listeners see the new values together
        // with this adjustment's delta in scoreChange.
        ZEventSystem.Raise(this);

        scoreChange = 0; //must reset so next time will be valid only if score adjusted
    }

    public void AdjustScoreToHitStarLevel(int nStarLevel)
    {
        // StarScores starts at index zero, so star level 1 reads entry 0. The score only ever goes
        // up here: with a threshold of 5000 and a score of 4200, it adds 800.
        int nStarScore = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.Metadata.StarScores[nStarLevel - 1];

        if (nStarScore > score) AdjustScore(nStarScore - score);
    }

    public bool IsRoundOver
    {
        get { return noPossibleFail || goalAchieved; }
    }

    //round wins
    public bool goalAchieved
    {
        // A quit or a no-moves failure blocks a win from objectives, but forceSuccess overrides
        // both.
        get { return forceSuccess || (!quitFail && !noPossibleFail && objectivesComplete); }
    }

    public bool objectivesComplete
    {
        get
        {
            var nComplete = false;
            // With no ObjectiveManager present, the objectives count as incomplete.
            if (ObjectiveManager.get != null)
            {
                nComplete = ObjectiveManager.get.IsComplete;
            }
            return (nComplete);
        }
    }

    public bool scoreAchieved
    {
        get { return score >= scoreGoal; }
    }

    //round losses
    public bool quitFail { get; private set; }

    public void quit()
    {
        quitFail = true;
    }

    public bool noPossibleFail { get; private set; }

    public void NoPossibleMoves()
    {
        noPossibleFail = true;
    }

    public void NoPossibleFailReset()
    {
        noPossibleFail = false;
    }

    //loops
    public int loops { get; private set; }
    public int loopedPieces { get; private set; }

    public void AddLoop(int nPieces)
    {
        ++loops;
        loopedPieces += nPieces;
    }

    public int coinValueSpent { get; private set; }

    public void SpendCoinValue(int nCoinValue)
    {
        coinValueSpent += nCoinValue;
    }

    public int coinsBought { get; private set; }

    public void AddCoinsBought(int nCoinValue)
    {
        coinsBought += nCoinValue;
    }

    public int coinsGrinded { get; private set; }

    public void AddCoinsGrinded(int nCoinValue)
    {
        coinsGrinded += nCoinValue;
    }

    public int totalPurchaseCents { get; private set; }

    public void AddPurchaseCents(int nPurchaseCents)
    {
        totalPurchaseCents += nPurchaseCents;

        var progress = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
        var gm = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        // Purchase cents are added to the persistent CurrentLevelCents key only while the selected
        // level is the furthest unlocked one.
        if (gm.SelectedLevelRuntime == progress.GetFurthestUnlockedLevel()) {
            ZUserKeys.AddInt("CurrentLevelCents", nPurchaseCents);
        }
    }

    public int movesTimeLeftAtGoalAchieved { get; private set; }

    public void OnGoalAchieved(int nMovesTimeLeft)
    {
        movesTimeLeftAtGoalAchieved = nMovesTimeLeft;
    }

    public void BumpToOneStar()
    {
        // Raises the score to exactly scoreGoal when it is below it, going through AdjustScore so
        // the star and score events still fire; for example, a goal of 3000 with a score of 2500
        // adds 500.
        if (!scoreAchieved) AdjustScore(scoreGoal - score);
    }
}

/// <summary>
/// Raised by AdjustScore with the new whole star count each time that count goes up.
/// </summary>
public class StarEarnedEvent : ZGameEvent
{
    public StarEarnedEvent(int nStarCount)
    {
        starCount = nStarCount;
    }

    public int starCount { get; private set; }  //earned stars
}

using System;
using System.Collections.Generic;

using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;

using leash.core.debug;
using leash.core.logging;

/// <summary>
/// This singleton is responsible for keeping track of the authentication status, 
/// and tracking the local tallies for achievements.  Makes sure that progress is
/// applied to the server only when it needs to be.
/// </summary>
public class AchievementTracker
{
    // All access points for Achievement tracker should be done throuhg this singleton
    private static AchievementTracker m_Instance = null;

    // Local score tracking, do this to prevent too many score updates to server on android
    private Dictionary<AchievementInfo.AchievementType, int> m_AchievementProgressInRound = null;
    private List<AchievementInfo.AchievementType> m_ScoreAchievementTypes = null;
    private List<AchievementInfo.AchievementType> m_AchievementsCompletedThisRound = null;

    public AchievementTracker()
    {
        // Technically the constructor shouldn't do anything since we are
        // basically making it a global static reference
        m_Instance = this;
    }

    private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Social, "AchievementTracker", typeof(AchievementTracker));
    public static AchievementTracker Instance
    {
        get
        {
            // The first access creates the tracker, and its constructor registers itself as
            // m_Instance, so every later access returns that same object.
            return (m_Instance == null) ? new AchievementTracker() : m_Instance;
        }
    }

    /// <summary>
    /// Stays null until Initialize runs; every public update method checks this and asserts instead
    /// of working on missing data.
    /// </summary>
    public AchievementInfo AchievementInfo { get; private set; }                // Store achievement data here

    /// <summary>
    /// This should only be called once at startup, setup members and initialize data
    /// </summary>
    public void Initialize()
    {
        // The order matters: AchievementInfo must be loaded and initialized before the first
        // server load, because LoadAchievementsCallback looks up local entries through it.
        AchievementInfo = (AchievementInfo)Resources.Load("AchievementInfo");
        AchievementInfo.Initialize();
        m_AchievementProgressInRound = new Dictionary<AchievementInfo.AchievementType, int>();
        m_ScoreAchievementTypes = new List<AchievementInfo.AchievementType>();
        // Score updates start with GlobalPointsScored only; the per-scene max score types are
        // added and removed around max score checks.
        m_ScoreAchievementTypes.Add(AchievementInfo.AchievementType.GlobalPointsScored);
        m_AchievementsCompletedThisRound = new List<AchievementInfo.AchievementType>();

        // This only asks the server when already authenticated, so a tracker initialized before
        // sign-in skips this first load.
        RetrieveAchievementServerData();
    }

    public void ShowNativeAchievementUI(int n)
    {
        if (GameMetaPlatform.instance.IsAuthenticated())
        {
            Social.Active.ShowAchievementsUI();
        }
    }

    /// <summary>
    /// Passes progress immediately to GMP, but does not authenticate on its own
    /// </summary>
    /// <param name="achievementType"> Achievement identifier </param>
    /// <param name="progress"> Current Progress </param>
    public void UpdateAchievementProgress(AchievementInfo.AchievementType achievementType, int progressIncrement)
    {
        if (AchievementInfo == null)
        {
            s_LogEmitter.Assert(false, "UpdateAchievementProgress", "Cannot update achievement progress when achievement tracker hasn't been initialized!");
            return;
        }
        
        AchievementDebugHUD.WriteLine("UpdateStart");
        s_LogEmitter.Info("SetAchievementProgress", "Achievement Updating: {0}", achievementType.ToString());
        AchievementInfo.Achievement achievement = AchievementInfo.GetAchievement(achievementType);
        // Local progress is updated whether or not we are signed in. Local progress that never
        // reaches the server is pushed later by LoadAchievementsCallback when the server value is
        // lower.
        AchievementInfo.AchievementProgress localAchievementProgress = AchievementInfo.UpdateLocalAchievementDataEntry(achievementType, progressIncrement);

        // If we are authenticated then send the new authenticate, otherwise queue for the next authenticate
        if (GameMetaPlatform.instance.IsAuthenticated() && achievement != null && localAchievementProgress != null)
        {
            AchievementDebugHUD.WriteLine("Updating " + achievementType.ToString() + " " + localAchievementProgress.Progress);
            // Score achievements report an absolute percentage, so repeating a report cannot
            // overshoot. The others send only this call's increment.
            if (IsScoreAchievement(achievementType))
            {
                double currentProgress = CalculatePercentageComplete(achievement, localAchievementProgress);
                (Social.Active as PlayGamesPlatform).ReportProgress(achievement.m_GooglePlayID, currentProgress, AchievementProgressCallback);     // Always overwrite progress instead of incrementing
            }
            else
            {
                (Social.Active as PlayGamesPlatform).IncrementAchievement(achievement.m_GooglePlayID, progressIncrement, AchievementProgressCallback);  // handle incrementing for non-max score achievements
            }
        }
        else
        {
            AchievementDebugHUD.WriteLine("Not Authenticated");
        }
    }

    /// <summary>
    /// Sets the achievement progress regardless of current progress.  NOTE: use this method ONLY
    /// for things that have a max progress to high to use increment, ie 999999.
    /// </summary>
    /// <param name="achievementType"> Achievement identifier </param>
    /// <param name="progress"> Current Progress </param>
    public void SetAchievementProgress(AchievementInfo.AchievementType achievementType, int progress)
    {
        if (AchievementInfo == null)
        {
            s_LogEmitter.Assert(false, "SetAchievementProgress", "Cannot update achievement progress when achievement tracker hasn't been initialized!");
            return;
        }

        s_LogEmitter.Info("SetAchievementProgress", "Achievement Updating: {0}", achievementType.ToString());
        AchievementInfo.Achievement achievement = AchievementInfo.GetAchievement(achievementType);
        AchievementInfo.AchievementProgress localAchievementProgress = AchievementInfo.SetLocalAchievementDataEntry(achievementType, progress);

        // Already completed local entries are not reported again.
        if (GameMetaPlatform.instance.IsAuthenticated() && achievement != null && localAchievementProgress != null && !localAchievementProgress.IsComplete)
        {
            AchievementDebugHUD.WriteLine("Updating " + achievementType.ToString() + " " + localAchievementProgress.Progress);
            double currentProgress = CalculatePercentageComplete(achievement, localAchievementProgress);
            Social.Active.ReportProgress(achievement.m_GooglePlayID, currentProgress, AchievementProgressCallback);  // Always overwrite progress instead of incrementing
        }
        else
        {
            AchievementDebugHUD.WriteLine("Not Authenticated");
        }
    }

    /// <summary>
    /// finds out how far we have gotten with the achievements on the server
    /// </summary>
    public void RetrieveAchievementServerData()
    {
        if (GameMetaPlatform.instance.IsAuthenticated())
        {
            Social.Active.LoadAchievements(LoadAchievementsCallback);
        }
    }

    /// <summary>
    /// This method should be called for all achievements, and will store the progress and only report 
    /// progress to the server if progress has passed a certain threshold.
    /// </summary>
    /// <param name="achievementType"> type of achievement we want to update </param>
    /// <param name="progressIncrement"> amount to increment the achievement with </param>
    public void UpdateAchievementProgressInPuzzle(AchievementInfo.AchievementType achievementType, int progressIncrement)
    {
        if (AchievementInfo == null)
        {
            s_LogEmitter.Assert(false, "UpdateAchievementProgressInPuzzle", "Cannot update achievement progress when achievement tracker hasn't been initialized!");
            return;
        }

        // Once an achievement unlocks within a round it is ignored until
        // PushPuzzleAchievementProgress clears the completed list.
        if (AchievementInfo.ShouldUpdateAchievement(achievementType) && !m_AchievementsCompletedThisRound.Contains(achievementType))
        {
            if (m_AchievementProgressInRound.ContainsKey(achievementType))
            {
                m_AchievementProgressInRound[achievementType] += progressIncrement;
            }
            else
            {
                m_AchievementProgressInRound.Add(achievementType, progressIncrement);
            }

            // HasAchievementBeenUnlocked reads the round tally with the indexer, so the entry
            // added just above must exist before this call.
            if (HasAchievementBeenUnlocked(achievementType))
            {
                AchievementDebugHUD.WriteLine(achievementType.ToString() + " Unlocked in round.");
                UpdateAchievementProgress(achievementType, m_AchievementProgressInRound[achievementType]);  // ensure that we can unlock within the same round
                // The tally was just sent, so it is dropped here to keep the end of round push
                // from sending it a second time.
                m_AchievementProgressInRound.Remove(achievementType);
                m_AchievementsCompletedThisRound.Add(achievementType);
            }
        }
    }

    /// <summary>
    /// call this when a puzzle has been completed to push achievement progress to the server
    /// </summary>
    public void PushPuzzleAchievementProgress()
    {
        AchievementDebugHUD.ClearHUD();
        AchievementDebugHUD.WriteLine("Pushing Achievements to the server");
        // Pushes whatever is left of each round tally, then resets both lists so the next round
        // starts empty.
        foreach (KeyValuePair<AchievementInfo.AchievementType, int> entry in m_AchievementProgressInRound)
        {
            UpdateAchievementProgress(entry.Key, entry.Value);
        }

        m_AchievementProgressInRound.Clear();
        m_AchievementsCompletedThisRound.Clear();
    }

    /// <summary>
    /// Show the achievements ui
    /// </summary>
    public void ShowAchievmentUI()
    {
        if (GameMetaPlatform.instance.IsAuthenticated())
        {
            Social.Active.ShowAchievementsUI();
        }
    }

    /// <summary>
    /// Add the achievements to update max score in a level.  These are only safe to use when
    /// checking for new max scores!
    /// </summary>
    public void AddMaxSceneScoreAchievementsToScoreUpdate()
    {
        // This does not check for duplicates. Calling it twice makes UpdateScoreAchievements apply
        // the score twice to each of these types.
        m_ScoreAchievementTypes.Add(AchievementInfo.AchievementType.MaxScoreLow);
        m_ScoreAchievementTypes.Add(AchievementInfo.AchievementType.MaxScoreMed);
    }

    /// <summary>
    /// use this to set the scene score achievements back to only global points scored
    /// </summary>
    public void RemoveMaxSceneScoreAchievementsFromScoreUpdate()
    {
        // Clears everything, including duplicates from repeated adds, and restores the single
        // starting entry.
        m_ScoreAchievementTypes.Clear();
        m_ScoreAchievementTypes.Add(AchievementInfo.AchievementType.GlobalPointsScored);
    }

    /// <summary>
    /// Update all the score related achievements at once
    /// </summary>
    /// <param name="score"></param>
    public void UpdateScoreAchievements(int score)
    {
        // Every score type in the list receives the full score as its increment.
        foreach (AchievementInfo.AchievementType type in m_ScoreAchievementTypes)
        {
            UpdateAchievementProgressInPuzzle(type, score);
        }
    }

    // Private callbacks

    private void AchievementProgressCallback(bool successful)
    {
        AchievementDebugHUD.WriteLine("Callback result: " + successful);
    }

    private void LoadAchievementsCallback(IAchievement[] achievementsServerProgress)
    {
        // A null result array is ignored. Entries are reconciled one by one by comparing
        // percentages on the same floored 0 to 100 scale.
        if (achievementsServerProgress != null)
        {
            int length = 0;

            length = achievementsServerProgress.Length;

            for (int i = 0; i < length; i++)
            {
                String id = string.Empty;
                double percent = 0;

                IAchievement achievement = achievementsServerProgress[i];
                if (achievement != null)
                {
                    id = achievement.id;
                    percent = achievement.percentCompleted;

                    if (AchievementInfo == null)
                    {
                        s_LogEmitter.Assert(false, "LoadAchievementsCallback", "Cannot update achievement progress when achievement tracker hasn't been initialized!");
                    }
                    // If the tracker is not initialized this falls through to the warning below
                    // instead of dereferencing.
                    AchievementInfo.Achievement achievementContent = (AchievementInfo != null) ? AchievementInfo.GetAchievementDataUsingStringkey(id) : null;
                    if (achievementContent != null)
                    {
                        AchievementInfo.AchievementProgress localProgress = AchievementInfo.GetAchievementProgressEntry(achievementContent.m_Achievement);
                        double localPercent = CalculatePercentageComplete(achievementContent, localProgress);

                        // Equal percentages need no action. Only the side that is behind gets
                        // updated.
                        if (localPercent > percent)  // if local data is higher push the new data to the server
                        {
                            if (localProgress.IsComplete)
                                (Social.Active as PlayGamesPlatform).ReportProgress(id, 100, AchievementProgressCallback);
                            else
                                (Social.Active as PlayGamesPlatform).ReportProgress(id, localPercent, AchievementProgressCallback);
                        }
                        else if (localPercent < percent)
                        {
                            // A completed server entry snaps local progress to the goal, no matter
                            // what percentage was reported.
                            if (achievement.completed)  // sometimes percentage doesn't go all the way to 100, so just force to 100% if the server says completed
                            {
                                localProgress.Progress = achievementContent.m_AchievementGoal;
                            }
                            else  // update the local progress
                            {
                                // Example: the server reports 60, local is 24 and the goal is 150.
                                // 0.36 * 150 adds 54 to local progress. Because percent is above
                                // localPercent here, the increment is never negative before the
                                // uint cast.
                                int incrementTillComplete = CalculateIncrementFromPercentage(percent, localPercent, achievementContent.m_AchievementGoal);
                                localProgress.Progress += (uint)incrementTillComplete;
                            }
                        }
                    }
                    else
                    {
                        s_LogEmitter.Warning("LoadAchievementsCallback", "achievement entry was null");
                    }
                }
                else
                {
                    s_LogEmitter.Error("LoadAchievementsCallback", "server entry returned null");
                }
            }
        }
    }

    // private helper methods  

    private bool HasAchievementBeenUnlocked(AchievementInfo.AchievementType achievementType)
    {
        if (AchievementInfo == null)
        {
            s_LogEmitter.Assert(false, "HasAchievementBeenUnlocked", "Cannot query achievement progress when achievement tracker hasn't been initialized!");
            return false;
        }

        AchievementInfo.AchievementProgress progress = AchievementInfo.GetAchievementProgressEntry(achievementType);
        AchievementInfo.Achievement achievement = AchievementInfo.GetAchievement(achievementType);
        bool unlocked = false;

        if (progress != null && achievement != null)
        {
            // Counts the unsent round tally on top of stored progress, so an unlock can be
            // detected before anything is pushed.
            double progressIncludeRound = progress.Progress + m_AchievementProgressInRound[achievementType];
            unlocked = progressIncludeRound >= achievement.m_AchievementGoal;
        }

        return unlocked;
    }

    private double CalculatePercentageComplete(AchievementInfo.Achievement achievement, AchievementInfo.AchievementProgress localProgress)
    {
        // Example: 37 / 150 * 100 = 24.67, which floors to 24. Flooring means a value reaches 100
        // only when progress has reached the goal.
        return Math.Floor((double)localProgress.Progress / (double)achievement.m_AchievementGoal * 100);  // use a 0-100 scale with no decimal to find percentages
    }

    private int CalculateIncrementFromPercentage(double highPercentage, double lowPercentage, uint achievementGoal)
    {
        double percentageToAdd = (highPercentage - lowPercentage) / 100;  // make a 0-1 scale from percentage
        // Ceiling rounds partial units up. For example, goal 7 with a 50 point gap gives 3.5,
        // which becomes 4.
        return (int)Math.Ceiling(achievementGoal * percentageToAdd);
    }

    /// <summary>
    /// These types report through ReportProgress, overwriting the server value, instead of
    /// IncrementAchievement.
    /// </summary>
    private bool IsScoreAchievement(AchievementInfo.AchievementType achievmentType)
    {
        return achievmentType == AchievementInfo.AchievementType.MaxScoreLow ||
            achievmentType == AchievementInfo.AchievementType.MaxScoreMed ||
            achievmentType == AchievementInfo.AchievementType.GlobalPointsScored;
    }
}

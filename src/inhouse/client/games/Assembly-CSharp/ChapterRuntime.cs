using System;
using System.Collections;
using System.Collections.Generic;

using com.ea.pets.model.proto;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.time;
using leash.game.puzzle;

namespace leash.game.progress
{
    /// <summary>
    /// Runtime view of one chapter: its regular levels, its challenge levels and the gate state.
    /// GatePassed and the GateCompletionTime setter go through m_PersistentData, so they throw
    /// until InitializePersistentData has run.
    /// </summary>
    public class ChapterRuntime
    {
        public const string kGateCompleteReasonCountdown = "Timer Finished";
        public const string kGateCompleteReasonGift = "Gift";
        public const string kGateCompleteReasonLogin = "FB Connect";
        public const string kGateCompleteReasonDisabled = "Gates turned off by Swrve";
        public const string kGateCompleteReasonChallengesComplete = "Challenges Completed";

        private PuzzleLevelConfig.ChapterVariant m_Tuning;
        private ChapterSaveData m_PersistentData;
        private List<LevelRuntime> m_Levels = new List<LevelRuntime>();
        private List<LevelRuntime> m_ChallengeLevels = new List<LevelRuntime>();
        /// <summary>
        /// DateTime.MinValue means no countdown is running. MinValue.Ticks is 0, so a zero in save
        /// data reads back as unset.
        /// </summary>
        private DateTime m_GateCompletionTime = DateTime.MinValue;

        private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "ChapterRuntime");
        private static LogEmitter Log
        {
            get { return ChapterRuntime.s_LogEmitter; }
        }

        public PuzzleLevelConfig.ChapterVariant Tuning { get { return m_Tuning; } }
        public List<LevelRuntime> Levels { get { return m_Levels; } }
        public List<LevelRuntime> ChallengeLevels { get { return m_ChallengeLevels; } }

        public bool GatePassed { get { return m_PersistentData.GatePassed; } set { m_PersistentData.GatePassed = value; } }
        public DateTime GateCompletionTime 
        { 
            get { return m_GateCompletionTime; } 
            set 
            { 
                m_GateCompletionTime = value; 
                // Stored as ticks so the save data holds a plain long. InitializePersistentData
                // rebuilds the DateTime from it.
                m_PersistentData.GateCompletionTime = value.Ticks; 
            } 
        }
        public int ChapterIndex { get; private set; }
        public bool HasChallengeLevels { get { return ChallengeLevels.Count > 0; } }
        public bool IsGateCompletionTimeSet { get { return GateCompletionTime != DateTime.MinValue; } }
        public bool IsGateCompletionTimeReached { get { return AppTime.Now >= GateCompletionTime; } }
        public bool HasViralGate
        {
            get { return HasChallengeLevels && GetViralGateBehavior() != ViralGateBehavior.Off; }
        }

        // Gets the level runtime for the first level in this chapter.
        public LevelRuntime FirstLevel
        {
            // Needs at least one regular level; an empty list throws here and in LastLevel.
            get { return Levels[0]; }
        }

        // Gets the last level in this chapter (not the final challenge level).
        public LevelRuntime LastLevel
        {
            get { return Levels[Levels.Count - 1]; }
        }

        // Gets the OverallLevelIndex for the first level in this chapter.
        public int FirstLevelIndex
        {
            get { return FirstLevel.OverallLevelIndex; }
        }

        // Gets the OverallLevelIndex for the last level in this chapter (not the final challenge level).
        public int LastLevelIndex
        {
            get { return LastLevel.OverallLevelIndex; }
        }

        // Gets the Map Node Index for the first level.
        public int FirstMapNodeIndex
        {
            get { return FirstLevel.MapNodeIndex; }
        }

        // Gets the map node index for the last node.  If there's a challenge level, this is the map node for the challenge level.
        public int LastMapNodeIndex
        {
            get
            {
                // Same test as HasViralGate. While a gate is active, the chapter ends on the
                // shared challenge node.
                if (HasChallengeLevels && GetViralGateBehavior() != ViralGateBehavior.Off)
                {
                    return ChallengeLevels[0].MapNodeIndex;
                }
                return LastLevel.MapNodeIndex;
            }
        }

        // Gets the number of map nodes occupied by this chapter.
        public int NodeCount
        {
            // Example: regular levels on nodes 10–24 plus an active gate on node 25 gives 25 - 10
            // + 1 = 16.
            get { return LastMapNodeIndex - FirstMapNodeIndex + 1; }
        }

        public bool ShouldPlayUnlockEffect { get; set; }

        //
        // Public interface.
        //

        // Sets up the chapter runtime.
        public bool Build(PuzzleLevelConfig.ChapterVariant chapter, int chapterIndex, int startingLevelIndex, int startingMapNodeIndex)
        {
            if (chapter == null)
            {
                ChapterRuntime.Log.Error("Build", "Cannot build a chapter runtime from a null variant.");
                return false;
            }

            m_Tuning = chapter;

            this.ChapterIndex = chapterIndex;

            // Create level info from tuning data.
            BuildLevels(chapter.Levels, m_Levels, startingLevelIndex, startingMapNodeIndex, false);

            // The challenge node comes right after the last regular node: start node 10 with 15
            // levels gives 25. Challenge levels number their overall index from 0, apart from the
            // regular levels.
            int challengeMapNodeIndex = startingMapNodeIndex + this.Levels.Count;
            BuildLevels(chapter.ChallengeLevels, m_ChallengeLevels, 0, challengeMapNodeIndex, true);
            
            return true;
        }

        // Builds a list of level runtimes from level configs.
        private bool BuildLevels(
            List<PuzzleLevelConfig.LevelData> levelData, 
            List<LevelRuntime> levelRuntimes, 
            int startingLevelIndex, 
            int startingMapNodeIndex, 
            bool isChallengeLevels)
        {
            // Cleared first so that calling Build again replaces the runtimes instead of appending
            // to them.
            levelRuntimes.Clear();

            for (int i = 0; i < levelData.Count; ++i)
            {
                LevelRuntime level = new LevelRuntime();

                // If we're doing challenge levels, the map node for the first level of the challenge
                // should be same as the "starting node" (which is the first highlighted node).
                int mapNodeIndex = startingMapNodeIndex + (isChallengeLevels ? 0 : i);

                // The first and last flags are relative to this list, and the final false marks
                // these as non-event levels. On failure the list keeps the levels built so far.
                if (!level.Build(levelData[i], this,
                    startingLevelIndex + i,
                    i,
                    mapNodeIndex,
                    i == 0,
                    i == (levelData.Count - 1),
                    isChallengeLevels,
                    false))
                {
                    return false;
                }

                levelRuntimes.Add(level);
            }

            return true;
        }

        // Gets the total number of stars the player has collected in this chapter.
        public int GetTotalStarsInChapter()
        {
            int starCount = 0;
            for (int i = 0; i < Levels.Count; ++i)
            {
                starCount += Levels[i].Stars;
            }
            return starCount;
        }

        /// <summary>
        /// Returns true when there are no challenge levels. A level counts as complete once its
        /// score is above zero.
        /// </summary>
        public bool HasCompletedAllChallengeLevels()
        {
            for (int i = 0; i < ChallengeLevels.Count; ++i)
            {
                if (!ChallengeLevels[i].HasProgress)
                {
                    return false;
                }
            }
            return true;
        }

        public int GetCompletedChallengeLevelsCount()
        {
            int completedLevelCount = 0;
            for (int i = 0; i < ChallengeLevels.Count; ++i)
            {
                if (ChallengeLevels[i].HasProgress)
                {
                    ++completedLevelCount;
                }
            }
            return completedLevelCount;
        }

        // Returns the level runtime with the matching index, or null if we don't have one.
        public LevelRuntime GetLevelFromOverallIndex(int overallLevelIndex)
        {
            for (int i = 0; i < Levels.Count; ++i)
            {
                var chapterLevel = Levels[i];
                if (chapterLevel.OverallLevelIndex == overallLevelIndex)
                {
                    return chapterLevel;
                }
            }

            return null;
        }

        // Starts the gate countdown timer.
        public void StartGateTimerIfNeeded()
        {
            // If the gate has been solved or a unlock date has already been set, bail.
            if (GatePassed || IsGateCompletionTimeSet)
            {
                return;
            }

            // When testing. unlock immediately.
            if (!HasChallengeLevels || TestSetup.SimSetup.m_SimulationType == TestSetup.SimulationType.NormalPlaythrough)
            {
                CompleteGate(null);
                return;
            }

            if (GetViralGateBehavior() == ViralGateBehavior.Off)
            {
                // Unlock the gate immediately.
                CompleteGate(kGateCompleteReasonDisabled);
                return;
            }

            // Set unlock date.
            double unlockInHours = Tuning.ViralGateUnlockDuration;
            
            // Example: a duration of 24 gives AppTime.Now plus 24 hours. The time is saved locally
            // and to the server before the timer is scheduled.
            GateCompletionTime = AppTime.Now.AddHours(unlockInHours);
            zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Starting Gate Timer");

            ScheduleGateCompletion();

            Log.Data(StaticLogEmitter.MakeLogData("gate", new Dictionary<string, object>()
                            {
                                {"duration",unlockInHours},
                                {"chapter",ChapterIndex},
                                {"completeTime",GateCompletionTime.ToString()}
                            }))
                .Info("StartGateCountdown", "Started Viral Gate ({0} hours)", unlockInHours);
        }

        public void UpdateGateState()
        {
            // Acts only while a countdown is pending and the gate is not yet passed.
            if (GatePassed || !IsGateCompletionTimeSet)
            {
                return;
            }

            // Either the countdown expiring or every challenge level having a score passes the
            // gate.
            if (IsGateCompletionTimeReached)
            {
                CompleteGate(kGateCompleteReasonCountdown);
            }

            if (HasCompletedAllChallengeLevels())
            {
                CompleteGate(kGateCompleteReasonChallengesComplete);
            }
        }

        public void HandleCountdownComplete()
        {
            // Stops a timer that fires after the gate was passed some other way from completing it
            // again.
            if (GatePassed)
            {
                return;
            }
            CompleteGate(kGateCompleteReasonCountdown);
        }

        /// <summary>
        /// GatePassed is set and the time cleared before the events are raised, so handlers already
        /// see the gate as passed. The save runs after the gifts and quests are cleared. An empty
        /// or null reason skips only the log entry.
        /// </summary>
        public void CompleteGate(string reason)
        {
            GatePassed = true;
            GateCompletionTime = DateTime.MinValue;

            // Send event.  We can be more fine-grained later if we need to.
            ZEventSystem.Raise(new PlayerMadeProgressEvent());
            ZEventSystem.Raise(new UnlockLevelsEvent());
            const string KEY_ACHIEVEMENT_METHOD = "ViralGates";
            zFriendFlixUser.clearViralGateGiftsAndQuests();
            AnalyticsService.LogEvent_AchievementProgress(this.ChapterIndex.ToString(), KEY_ACHIEVEMENT_METHOD);
            zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Completed Viral Gate");

            SagaMap map = SagaMap.Get;
            if (map != null)
            {
                map.CameraSlideNextZone(ChapterIndex);
            }

            if (!string.IsNullOrEmpty(reason))
            {
            	Log.Data(StaticLogEmitter.MakeLogData("gate", new Dictionary<string, object>()
                            {
                                {"chapter",ChapterIndex},
                                {"reason",reason}
                            }))
                    .Info("HandleGateUnlocked", "Viral Gate Unlocked");
            }
        }

        private void ScheduleGateCompletion()
        {
            // The target time passed to the callback is ignored. HandleCountdownComplete checks
            // GatePassed itself.
            GameSystems.Get<ITimerManager>().AddTimer(GateCompletionTime, (DateTime targetTime) => { HandleCountdownComplete(); });
        }

        // Initializes this runtime from persistent data.
        public bool InitializePersistentData(ChapterSaveData saveData)
        {
            if (saveData == null)
            {
                ChapterRuntime.Log.Error("InitializePersistentData", "Cannot initialize persistent data with a null save data object.");
                return false;
            }

            m_PersistentData = saveData;

            // Initialize persistent levels.
            if (!InitializePersistentDataFromLevelArray(m_Levels, m_PersistentData.Levels))
            {
                return false;
            }

            // Initialize persistent challenge levels.
            if (!InitializePersistentDataFromLevelArray(m_ChallengeLevels, m_PersistentData.ChallengeLevels))
            {
                return false;
            }

            // Set up gate completion.
            m_GateCompletionTime = new DateTime(m_PersistentData.GateCompletionTime);

            // Set up gate unlock animation state.  We cache this off here so we don't have to
            // re-check the level status each time this runtime gets rebuilt.
            this.ShouldPlayUnlockEffect = (GetCompletedChallengeLevelsCount() < ChallengeLevels.Count);

            return true;
        }


        // Checks to see if an active gate has passed unlock conditions.  Should be called from OnRunLoop in case a gate has expired.
        public void CheckForGateCompletion()
        {
            if (IsGateCompletionTimeSet)
            {
                // If the gate has been switched off while a countdown was running, it is passed at
                // once.
                if (GetViralGateBehavior() == ViralGateBehavior.Off)
                {
                    CompleteGate(kGateCompleteReasonDisabled);
                }
                else if (IsGateCompletionTimeReached)
                {
                    HandleCountdownComplete();
                }
                else
                {
                    ScheduleGateCompletion();
                }
            }
        }

        // Initializes an array of levels from persistent data.
        private bool InitializePersistentDataFromLevelArray(List<LevelRuntime> levelRuntimes, List<LevelSaveData> levelSaveDataCollection)
        {
            for (int i = 0; i < levelRuntimes.Count; ++i)
            {
                // Get the save data for this chapter.  Create and add new data if it doesn't already exist.
                LevelSaveData levelSaveData = null;
                // Save entries are matched to runtimes by position. Missing entries are appended,
                // so the save list grows to at least the runtime count; any extra entries are left
                // untouched.
                if (i < levelSaveDataCollection.Count)
                {
                    levelSaveData = levelSaveDataCollection[i];
                }
                else
                {
                    levelSaveData = new LevelSaveData();
                    levelSaveDataCollection.Add(levelSaveData);
                }

                // Initialize the runtime with the save data.
                if (!levelRuntimes[i].InitializePersistentData(levelSaveData))
                {
                    return false;
                }
            }
            return true;
        }

        // Clears persistent data for this chapter.
        public void ClearPersistentData()
        {
            ClearPersistentDataFromLevelArray(m_Levels);
            ClearPersistentDataFromLevelArray(m_ChallengeLevels);
            this.GatePassed = false;
            this.GateCompletionTime = DateTime.MinValue;
            // All scores are zero at this point, so this is true whenever the chapter has
            // challenge levels.
            this.ShouldPlayUnlockEffect = (GetCompletedChallengeLevelsCount() < ChallengeLevels.Count);
        }

        private void ClearPersistentDataFromLevelArray(List<LevelRuntime> levelRuntimes)
        {
            for (int i = 0; i < levelRuntimes.Count; ++i)
            {
                levelRuntimes[i].ClearPersistentData();
            }
        }

        //
        // Enum definitions.
        //

        public enum ViralGateBehavior
        {
            // Default behavior.
            Default,

            // Sets the gate timer, but doesn't allow unlocking the level by inviting friends.
            TimerOnly,

            // Gate is inactive.
            Off,
        }

        /// <summary>
        /// Static because the result depends only on config and the Swrve resource, never on the
        /// chapter. The force-disable flag overrides the A/B value. Variation 2 gives TimerOnly, 3
        /// gives Off, and any other value, including the default 0, gives Default.
        /// </summary>
        public static ChapterRuntime.ViralGateBehavior GetViralGateBehavior()
        {
            if (Config.getValue<bool>("ViralGateForceDisabled", false))
            {
                return ViralGateBehavior.Off;
            }

            // Swrve A/B override.
            int variation = ZSwrve.instance.GetResourceAttribute<int>("Progression_gate_functionality_2", "variation", 0);
            switch (variation)
            {
                case 2:
                    return ViralGateBehavior.TimerOnly;
                case 3:
                    return ViralGateBehavior.Off;
                default:
                    return ViralGateBehavior.Default;
            }
        }

        /// <summary>
        /// Lazy iterator: the lists are read when enumerated, with regular levels first and
        /// challenge levels after.
        /// </summary>
        public IEnumerable<LevelRuntime> GetAllLevels(bool includeChallenegeLevels = false)
        {
            for (int levelIndex = 0; levelIndex < this.Levels.Count; ++levelIndex)
            {
                yield return this.Levels[levelIndex];
            }

            if (includeChallenegeLevels)
            {
                for (int levelIndex = 0; levelIndex < this.ChallengeLevels.Count; ++levelIndex)
                {
                    yield return this.ChallengeLevels[levelIndex];
                }
            }
        }
    }
}

/*
 * Holds one puzzle level's position in the progression and its saved progress. ChapterRuntime
 * calls Build to set indices and flags, then InitializePersistentData to attach the save record
 * that Stars and Score read and write. BuildMetadata loads the puzzle asset to derive scene
 * resource info and star thresholds, which GiftStars depends on. IsUnlocked asks either the Orange
 * Throne system or player progress, depending on the level kind.
 */
using System;

using com.ea.pets.model.proto;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.puzzle;
using UnityEngine;

namespace leash.game.progress
{
    public class LevelRuntime
    {
        private PuzzleLevelConfig.LevelData m_Tuning;
        private LevelSaveData m_PersistentData;
        /// <summary>
        /// Kept as a field, not an auto-property, because GetSceneResourceInfo fills it through a
        /// ref argument.
        /// </summary>
        private int m_SceneResourceIndex;

        static private LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "LevelRuntime");
        static private LogEmitter Log
        {
            get { return LevelRuntime.s_LogEmitter; }
        }

        public PuzzleLevelConfig.LevelData Tuning { get { return m_Tuning; } }
        public LevelMetadata Metadata { get; private set; }

        public SceneResourceInfo SceneResources { get; private set; }
        public string SceneResourceID { get; private set; }
        public int SceneResourceIndex { get { return m_SceneResourceIndex; } }


        /// <summary>
        /// Both properties go straight to the save record, so they throw until
        /// InitializePersistentData has attached one.
        /// </summary>
        public int Stars { get { return m_PersistentData.Stars; } set { m_PersistentData.Stars = value; } }
        public int Score { get { return m_PersistentData.Scores; } set { m_PersistentData.Scores = value; } }

        public int OverallLevelIndex { get; private set; }
        public int ChapterLevelIndex { get; private set; }
        public int MapNodeIndex { get; private set; }
        public bool IsFirstLevelInChapter { get; private set; }
        public bool IsLastLevelInChapter { get; private set; }
        public bool IsChallengeLevel { get; private set; }
        public bool IsOrangeThroneEventLevel { get; private set; }

        public ChapterRuntime ContainingChapter { get; private set; }

        public bool IsAvailable { get; set; }

        /// <summary>
        /// ChapterRuntime counts a challenge level as completed when this is true.
        /// </summary>
        public bool HasProgress
        {
            get { return Score > 0; }
        }

        //
        // Public interface.
        //

        // Sets up the level runtime.
        public bool Build(PuzzleLevelConfig.LevelData level, 
                          ChapterRuntime containingChapter, 
                          int overallLevelIndex,
                          int chapterLevelIndex,
                          int mapNodeIndex,
                          bool isFirstLevelInChapter,
                          bool isLastLevelInChapter,
                          bool isChallengeLevel,
                          bool isOrangeThroneEventLevel)
        {
            // Only stores its arguments, and it always returns true. ChapterRuntime.BuildLevels
            // passes false for the Orange Throne flag.
            m_Tuning = level;
            ContainingChapter = containingChapter;

            OverallLevelIndex = overallLevelIndex;
            MapNodeIndex = mapNodeIndex;
            ChapterLevelIndex = chapterLevelIndex;
            IsFirstLevelInChapter = isFirstLevelInChapter;
            IsLastLevelInChapter = isLastLevelInChapter;
            IsChallengeLevel = isChallengeLevel;
            IsOrangeThroneEventLevel = isOrangeThroneEventLevel;

            // Initialize to available.
            IsAvailable = true;

            return true;
        }

        public bool BuildMetadata()
        {
            PuzzleLevel puzzle = Tuning.LevelReference.LoadedObject as PuzzleLevel;
            // Set when this method loads the asset itself, so it can unload it again afterwards
            // and leave the asset in the same loaded state it found.
            bool shouldUnloadAfterMetadataFetch = false;

            if (puzzle == null)
            {
                puzzle = Tuning.LevelReference.LoadAsset<PuzzleLevel>();
                shouldUnloadAfterMetadataFetch = true;
            }

            if (puzzle == null)
            {
                Log.Error("Build", "Puzzle reference ({0}) failed to load.  This should never happen.", Tuning.LevelReference);
                return false;
            }

            // Keeps only the text after the last slash, so "a/b/c" gives "c". With no slash,
            // LastIndexOf returns -1 and the whole string is kept.
            int lastSlash = puzzle.m_SceneResource.LastIndexOf('/');
            this.SceneResourceID = puzzle.m_SceneResource.Substring(lastSlash + 1);
            this.SceneResources = ObjectiveUtils.GetSceneResourceInfo(this.SceneResourceID, ref this.m_SceneResourceIndex);

            // Create copies the star scores into a new list before the asset may be unloaded
            // below.
            this.Metadata = LevelMetadata.Create(puzzle);

            // Unloading comes before the failure checks, so the asset is released even when this
            // method returns false.
            if (shouldUnloadAfterMetadataFetch)
            {
                Tuning.LevelReference.UnloadAsset();
            }

            if (this.SceneResources == null)
            {
                Log.Error("SetSceneResource", "Couldn't find scene resource info for resource ID ({0}).", this.SceneResourceID);
                return false;
            }

            if (Metadata == null)
            {
                return false;
            }

            return true;
        }

        // Initializes this runtime from persistent data.
        public bool InitializePersistentData(LevelSaveData saveData)
        {
            m_PersistentData = saveData;
            return true;
        }

        // Clears persistent data for this level.
        public void ClearPersistentData()
        {
            Stars = 0;
            Score = 0;
        }


        // Finds this level in the level asset bundle and returns the Unity object.
        public PuzzleLevel LoadLevel()
        {
            // Loads on every call. UnloadLevel releases the asset only when LevelReference reports
            // it as loaded.
            return Tuning.LevelReference.LoadAsset<PuzzleLevel>();
        }

        // Unloads the loaded level, if it is loaded.
        public void UnloadLevel()
        {
            if (Tuning.LevelReference.LoadedObject != null)
            {
                Tuning.LevelReference.UnloadAsset();
            }
        }

        // Gift stars to the player.
        public bool GiftStars(int stars)
        {
            // Gifts only raise the star count. With thresholds [100,200,300], gifting 2 stars sets
            // Score to 200. This needs BuildMetadata to have run, and stars must be from 1 up to
            // the number of thresholds.
            if (this.Stars < stars)
            {
                // Give the player the stars.
                this.Stars = stars;
                this.Score = Metadata.StarScores[stars - 1];

                ZEventSystem.Raise(new UnlockLevelsEvent());

                // Return success.
                return true;
            }

            // Gift failed, the player already has at least that many stars.
            return false;
        }

        //
        // Query functionality.
        //

        // Returns whether this level is unlocked.
        public bool IsUnlocked()
        {
            // Orange Throne levels unlock from the event's completed count. For example, 2
            // completed unlocks levels whose OverallLevelIndex is 2 or lower.
            if ( IsOrangeThroneEventLevel )
            {
                IOrangeThroneSystem system = GameSystems.Get<IOrangeThroneSystem>();
                return system.LevelsCompleted >= OverallLevelIndex;
            }

            // Regular levels are unlocked up to and including the furthest unlocked level's
            // overall index.
            LevelRuntime furthestUnlocked = GameSystems.Get<IPlayerProgress>().GetFurthestUnlockedLevel();
            return furthestUnlocked.OverallLevelIndex >= OverallLevelIndex;
        }
    }
}

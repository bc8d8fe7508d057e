/*
 * Repairs two gaps in stored level progress. Unless config disables it, the constructor builds a
 * map from each level index to the group of levels that sit in the same slot across all FTUE
 * variants. It also reads how many stars the end-of-chapter repair should grant.
 * GetFixedScoreAndStarValues reports the best score and stars across a level's group, or the
 * level's own values when it has no group. FixMissingEndOfChapterScores writes stars and the
 * matching score into the last level of each earlier chapter that has no progress, and both
 * repairs also recheck their config flags at call time.
 */
using System.Collections.Generic;
using UnityEngine;

using leash.core.logging;
using leash.game.progress;
using leash.game.winflowcontrol;

namespace leash.game.util
{
    public class ProgressFixup
    {
        /// <summary>
        /// Also the upper bound of the valid range, so IsStarRestoreValueValid accepts 1 to 3.
        /// </summary>
        const int kDefaultStarsRestoredForFixup = 3;

        /// <summary>
        /// Stays 0 when the constructor returns early or the end-of-chapter repair is disabled.
        /// That makes IsStarRestoreValueValid false, so FixMissingEndOfChapterScores returns
        /// without changing anything.
        /// </summary>
        int m_StarsToRestoreForEndOfChapterFixup;
        PuzzleLevelGame m_PuzzleLevelGame;
        /// <summary>
        /// Maps each level index to a list of the level indices in its variant group; several keys
        /// point at the same list instance.
        /// </summary>
        Dictionary<int, List<int>> m_FTUEVariantMap = new Dictionary<int, List<int>>();

        public ProgressFixup(PuzzleLevelGame puzzleLevelGame)
        {
            m_PuzzleLevelGame = puzzleLevelGame;

            if (m_PuzzleLevelGame == null)
            {
                Log.Warning("ProgressFixup", "Fixup class doesn't have a PuzzleLevelGame reference.");
                // Leaves the map empty and the star count at 0, so lookups use each level's own
                // values and the end-of-chapter repair does nothing.
                return;
            }

            if (!Config.getValue<bool>("DisableFTUEVariantFixup", false))
            {
                BuildFTUEVariantMap();
            }

            if (!Config.getValue<bool>("DisableEndOfChapterFixup", false))
            {
                m_StarsToRestoreForEndOfChapterFixup = Config.getValue<int>("EndOfChapterFixupStarsRestored", kDefaultStarsRestoredForFixup);
                
                if (!IsStarRestoreValueValid)
                {
                    // An out-of-range config value is only logged here. It is kept, and later it
                    // stops FixMissingEndOfChapterScores from running.
                    Log.Warning("BuildEndOfChapterLevelIndices", "Cannot restore {0} stars.  Must restore between one and three stars in fixup.", m_StarsToRestoreForEndOfChapterFixup);
                }
            }
        }

        static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Util, "FTUEVariantFixup");
        static LogEmitter Log { get { return s_LogEmitter; } }

        bool IsStarRestoreValueValid
        {
            get { return m_StarsToRestoreForEndOfChapterFixup >= 1 && m_StarsToRestoreForEndOfChapterFixup <= kDefaultStarsRestoredForFixup; }
        }

        // Production data bug: FTUE variants have some of their histories lost.  When seen,
        // this method will take the best score from the variant unit.
        public void GetFixedScoreAndStarValues(int levelID, bool isLevelCompleted, List<int> levelHighScores, List<int> levelStarCounts, out int highScore, out int stars)
        {
            List<int> variantUnit;
            // The config flag is read again on every call, so turning the repair off takes effect
            // even after the map was built. For example, if level 5 is grouped with level 9, with
            // scores[5]=0 and scores[9]=1200, the result is 1200.
            if (!Config.getValue<bool>("DisableFTUEVariantFixup", false) && m_FTUEVariantMap != null && m_FTUEVariantMap.TryGetValue(levelID, out variantUnit))
            {
                GetScoreAndStars(variantUnit, levelHighScores, levelStarCounts, out highScore, out stars);
            }
            else
            {
                GetScoreAndStars(levelID, levelHighScores, levelStarCounts, out highScore, out stars);
            }
        }

        static void GetScoreAndStars(int levelID, List<int> levelHighScores, List<int> levelStarCounts, out int score, out int stars)
        {
            // An index past the end of either list reports 0 instead of throwing.
            score = stars = 0;

            if (levelID < levelHighScores.Count)
            {
                score = levelHighScores[levelID];
            }

            if (levelID < levelStarCounts.Count)
            {
                stars = levelStarCounts[levelID];
            }
        }

        /// <summary>
        /// Takes the maximum score and the maximum stars separately, so the two results can come
        /// from different levels in the group.
        /// </summary>
        static void GetScoreAndStars(List<int> levelIDs, List<int> levelHighScores, List<int> levelStarCounts, out int score, out int stars)
        {
            score = stars = 0;

            int i, levelID;
            for (i = 0; i < levelIDs.Count; ++i)
            {
                levelID = levelIDs[i];
                if (levelID < levelHighScores.Count) { score = Mathf.Max(score, levelHighScores[levelID]); }
                if (levelID < levelStarCounts.Count) { stars = Mathf.Max(stars, levelStarCounts[levelID]); }
            }
        }

        void BuildFTUEVariantMap()
        {
            m_FTUEVariantMap.Clear();

            if (m_PuzzleLevelGame.m_FTUEVariants == null)
            {
                Log.Warning("BuildFTUEVariantMap", "PuzzleLevelGame has a null FTUEVariant container.");
                return;
            }

            int numVariants = m_PuzzleLevelGame.m_FTUEVariants.Count;
            if (numVariants == 0)
            {
                Log.Info("BuildFTUEVariantMap", "No FTUE Variants found in PuzzleLevelGame.");
                return;
            }

            // The longest chapter order among the variants sets how many chapter positions are
            // walked; shorter variants simply drop out at later positions.
            int numLevels = 0;
            for (int j = 0; j < numVariants; ++j)
            {
                numLevels = Mathf.Max(numLevels, m_PuzzleLevelGame.m_FTUEVariants[j].m_ChapterOrder.Count);
            }

            List<PuzzleLevelSet> variantSets = new List<PuzzleLevelSet>();
            List<int> variantUnit;

            // Go through each variant and get all the levels from all their chapters in the variant.
            for (int l = 0; l < numLevels; ++l)
            {
                // For chapter position l, collects the chapter that each variant places there.
                variantSets.Clear();
                int maxIndices = 0;
                for (int j = 0; j < numVariants; ++j)
                {
                    PuzzleLevelGame.FTUEVariant ftueVariant = m_PuzzleLevelGame.m_FTUEVariants[j];
                    if (l < ftueVariant.m_ChapterOrder.Count)
                    {
                        int chapterIndex = ftueVariant.m_ChapterOrder[l];
                        PuzzleLevelSet levelSet = m_PuzzleLevelGame.m_AllChapters[chapterIndex];
                        maxIndices = Mathf.Max(maxIndices, levelSet.m_PuzzleIndices.Count);
                        variantSets.Add(levelSet);
                    }
                }

                // Grab the unique levels in the set and build a variant unit for that level.
                for (int i = 0; i < maxIndices; ++i)
                {
                    // Level slot i across those chapters forms one group. For example, if position
                    // 0 holds a chapter with indices [5,6] in one variant and a chapter with
                    // [9,10] in another, the groups are [5,9] and [6,10]. When variants share a
                    // chapter, the list holds that index twice, which does not change the
                    // maximums.
                    variantUnit = new List<int>();
                    for (int j = 0; j < variantSets.Count; ++j)
                    {
                        if (i < variantSets[j].m_PuzzleIndices.Count)
                        {
                            variantUnit.Add(variantSets[j].m_PuzzleIndices[i]);
                        }   
                    }

                    AddFTUEVariantEntries(variantUnit);
                }
            }
        }

        void AddFTUEVariantEntries(List<int> variants)
        {
            for (int i = 0; i < variants.Count; ++i)
            {
                // Uses assignment instead of Add, so a level found in a later group replaces its
                // earlier entry instead of throwing.
                m_FTUEVariantMap[variants[i]] = variants;
            }
        }

        // Restores missing scores on the last level of every chapter before the last completed level.
        public void FixMissingEndOfChapterScores(IPlayerProgress playerProgress)
        {
            if (playerProgress == null) return;

            if (!IsStarRestoreValueValid) return;

            if (Config.getValue<bool>("DisableEndOfChapterFixup", false)) return;

            LevelRuntime lastCompletedLevel = playerProgress.GetLastCompletedLevel();
            if (lastCompletedLevel == null)
            {
                Log.Error("FixMissingEndOfChapterScores", "playerProgress.GetLastCompletedLevel() returned null, cannot perform fix here.");
                return;
            }

            // Walks only the chapters before the one that holds the last completed level, so that
            // chapter itself is never changed; a chapter index of 0 means no work.
            for (int i = 0; i < lastCompletedLevel.ContainingChapter.ChapterIndex; ++i)
            {
                ChapterRuntime chapter = playerProgress.Chapters[i];
                LevelRuntime level = chapter.LastLevel;

                // Fills only levels with no progress at all, and only when their metadata is
                // present to supply a score.
                if (!level.HasProgress && level.Metadata != null)
                {
                    level.Stars = m_StarsToRestoreForEndOfChapterFixup;
                    // StarScores is indexed from zero by star count, so restoring 3 stars reads
                    // StarScores[2], the score stored for three stars.
                    level.Score = level.Metadata.StarScores[m_StarsToRestoreForEndOfChapterFixup - 1];
                }
            }
        }
    }
}

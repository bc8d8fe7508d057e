/*
 * Holds difficulty tuning data as a ScriptableObject asset, exposed through the static get
 * property. That property stays null until LoadResource loads the asset named
 * DynamicDifficultyTuning from a Resources folder.
 */
using System;
using UnityEngine;

public class DynamicDifficultyTuning : ScriptableObject
{
    /// <summary>
    /// Shared instance filled only by LoadResource; stays null if the asset is missing or is not of
    /// this type.
    /// </summary>
    public static DynamicDifficultyTuning get { get; private set; }

    [Serializable]
    public class GlobalTuning
    {
        /// <summary>
        /// Plain default values kept in the asset; the code here never reads them.
        /// </summary>
        public float m_DefaultOfflineDifficultyValue = 0.5f;
        public int m_OfflineLoseStreakBeforeAdjustment = 25;
        public float m_OfflineLoseStreakAdjustmentDifficulty = 0.25f;
    }

    [Serializable]
    public class RandomizedFillMatchScoreSet
    {
        public float m_ColorChanger;
        public float m_ColorBomb;
        public float m_AreaClear;
        public float m_LineClear;
        public float m_AITargeter1;
        public float m_AITargeter2;
        public float m_AITargeter3;
        public float m_NormalMatch;
    }

    [Serializable]
    public class RandomizedFill
    {
        /// <summary>
        /// Two score sets of the same shape, one for actual matches and one for potential matches,
        /// each weighting special-piece kinds and normal matches.
        /// </summary>
        public RandomizedFillMatchScoreSet m_ScoreSetMatch;
        public RandomizedFillMatchScoreSet m_ScoreSetPotentialMatch;
        public int m_NumTests = 4;
    }

    [Serializable]
    public class PuzzleTuning
    {
        public RandomizedFill m_RandomizedFill;
    }

    public GlobalTuning m_Global;
    public PuzzleTuning m_Puzzle;

    public static void LoadResource()
    {
        // The null check makes repeated calls cheap, and a failed load is retried on the next
        // call.
        if (get == null)
        {
            get = Resources.Load("DynamicDifficultyTuning") as DynamicDifficultyTuning;
        }
    }
}

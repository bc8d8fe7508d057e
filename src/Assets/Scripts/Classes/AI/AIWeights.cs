/*
 * Serializable bundle of scoring weights that the AI reads when valuing moves. It holds flat
 * scores keyed by combo type or special piece type, plus grouped weights for objectives, droppers,
 * obstacles and miscellaneous bonuses. Per-level tables are int arrays read through the shared
 * static GetScore, which maps a 1-based level to an index and clamps it to the last entry. Keyed
 * lookups that find no row, and levels a table cannot serve, fall back to 0 rather than failing.
 */
using JsonFx.Json;
using leash.core.events;
using leash.core.subsystems;
using leash.game.levels;
using leash.game.ui;
using MatchThree;
using PuzzleFish;
using System;
using UnityEngine;

namespace leash.game.ai
{
    [Serializable]
    public class AIWeights
    {
        [Serializable]
        public class ComboScorePair
        {
            [SerializeField]
            private EMatchType m_ComboType = EMatchType.None;

            [SerializeField]
            private int m_Score;


            public EMatchType ComboType
            {
                get { return m_ComboType; }
            }


            public int Score
            {
                get { return m_Score; }
            }
        }

        [Serializable]
        public class SpecialPieceTriggerScorePair
        {
            [SerializeField]
            private PuzzlePieceMod.eTypes m_SpecialPieceType;

            [SerializeField]
            private int m_Score;


            public PuzzlePieceMod.eTypes SpecialPieceType
            {
                get { return m_SpecialPieceType; }
            }


            public int Score
            {
                get { return m_Score; }
            }
        }

        [Serializable]
        public class ObjectiveWeights
        {
            [SerializeField]
            private DropperWeights m_DropperWeights;

            [SerializeField]
            private int m_RecipeItemDestroyScore;

            [SerializeField]
            private int m_RevealUnknownSpotScore;

            [SerializeField]
            private int m_RevealKnownSpotScore;

            /// <summary>
            /// Indexed by tile-spread level through GetScore, so entry 0 serves level 1 and higher
            /// levels reuse the last entry.
            /// </summary>
            [SerializeField]
            private int[] m_TileSpreadClearScores;

            [SerializeField]
            private int m_MoveClimberDownScore;


            public DropperWeights Droppers
            {
                get { return m_DropperWeights; }
            }


            public int RecipeItemDestroyScore
            {
                get { return m_RecipeItemDestroyScore; }
            }


            public int RevealUnknownSpotScore
            {
                get { return m_RevealUnknownSpotScore; }
            }


            public int RevealKnownSpotScore
            {
                get { return m_RevealKnownSpotScore; }
            }


            public int MoveClimberDownScore
            {
                get { return m_MoveClimberDownScore; }
            }


            public int GetTileSpreadScore(int level)
            {
                return GetScore(m_TileSpreadClearScores, level);
            }
        }

        [Serializable]
        public class DropperWeights
        {
            [SerializeField]
            private int m_ShiftDropperTowardsCollectorScore;

            [SerializeField]
            private int m_ShiftDropperAwayFromCollectorScore;

            /// <summary>
            /// Per-level penalties; a missing or empty array makes every level cost 0.
            /// </summary>
            [SerializeField]
            private int[] m_ShiftDropperPenalties;

            [SerializeField]
            private int m_MoveDropperDownScore;

            [SerializeField]
            private int[] m_BreakableWallPenalties;

            [SerializeField]
            private int[] m_CagePenalties;

            [SerializeField]
            private int m_DropCollectorSearchTolerance;

            [SerializeField]
            private int m_MaxDropperSearchDepth;


            public int ShiftDropperTowardsBetterCollectorScore
            {
                get { return m_ShiftDropperTowardsCollectorScore; }
            }


            public int ShiftDropperAwayFromCollectorScore
            {
                get { return m_ShiftDropperAwayFromCollectorScore; }
            }


            public int MoveDropperDownScore
            {
                get { return m_MoveDropperDownScore; }
            }


            public int DropCollectorSearchTolerance
            {
                get { return m_DropCollectorSearchTolerance; }
            }


            public int MaxDropperSearchDepth
            {
                get { return m_MaxDropperSearchDepth; }
            }


            /// <summary>
            /// Penalty for shifting a dropper at the given level, taken from the per-level table; 0
            /// if the table is unset.
            /// </summary>
            public int GetShiftPenalty(int level)
            {
                return GetScore(m_ShiftDropperPenalties, level);
            }


            public int GetBreakableWallPenalty(int level)
            {
                return GetScore(m_BreakableWallPenalties, level);
            }


            public int GetCagePenalty(int level)
            {
                return GetScore(m_CagePenalties, level);
            }
        }

        /// <summary>
        /// Obstacle scores, two of them per level.
        /// </summary>
        [Serializable]
        public class ObstacleWeights
        {
            [SerializeField]
            private int[] m_BreakableWallScores;

            [SerializeField]
            private int[] m_CageScores;

            [SerializeField]
            private int m_MovableWallScore;

            [SerializeField]
            private int m_StationaryTileDestroyScore;


            public int MovableWallScore
            {
                get { return m_MovableWallScore; }
            }


            public int StationaryTileDestroyScore
            {
                get { return m_StationaryTileDestroyScore; }
            }


            public int GetCageScore(int level)
            {
                return GetScore(m_CageScores, level);
            }


            public int GetBreakableWallScore(int level)
            {
                return GetScore(m_BreakableWallScores, level);
            }
        }

        [Serializable]
        public class MiscellaneousWeights
        {
            [SerializeField]
            private int m_BoardFillBonus;

            [SerializeField]
            private int m_BoardFillBonusHeight;

            [SerializeField]
            private int m_HugeMergeBonus;

            [SerializeField]
            private int m_SpecialPieceMergeBonus;


            public int BoardFillBonus
            {
                get { return m_BoardFillBonus; }
            }


            public int BoardFillBonusHeight
            {
                get { return m_BoardFillBonusHeight; }
            }


            public int HugeMergeBonus
            {
			get { return m_HugeMergeBonus; }
            }
		
            public int SpecialPieceMergeBonus
            {
                get { return m_SpecialPieceMergeBonus; }
            }
        }


        [SerializeField]
        private ComboScorePair[] m_ComboScoreWeights;

        [SerializeField]
        private SpecialPieceTriggerScorePair[] m_SpecialPieceTriggerScoreWeights;

        [SerializeField]
        private ObjectiveWeights m_ObjectiveWeights;

        [SerializeField]
        private ObstacleWeights m_ObstacleWeights;

        [SerializeField]
        private MiscellaneousWeights m_MiscellaneousWeights;


        public ObjectiveWeights Objectives
        {
            get { return m_ObjectiveWeights; }
        }


        public ObstacleWeights Obstacles
        {
            get { return m_ObstacleWeights; }
        }


        public MiscellaneousWeights Miscellaneous
        {
            get { return m_MiscellaneousWeights; }
        }


        /// <summary>
        /// Returns the score of the first row matching comboType, or 0 when the table is null or
        /// has no such row, so unlisted combos add nothing.
        /// </summary>
        public int GetComboScore(EMatchType comboType)
        {
            if (m_ComboScoreWeights != null)
            {
                ComboScorePair scorePair = Array.Find(m_ComboScoreWeights, (pair) =>
                    {
                        return pair.ComboType == comboType;
                    });

                if (scorePair != null)
                {
                    return scorePair.Score;
                }
            }
            return 0;
        }


        /// <summary>
        /// Works like GetComboScore over the special-piece table: the first match wins, and an
        /// absent type gives 0.
        /// </summary>
        public int GetSpecialPieceTriggerScore(PuzzlePieceMod.eTypes specialPieceType)
        {
            if(m_SpecialPieceTriggerScoreWeights != null)
            {
                SpecialPieceTriggerScorePair scorePair = Array.Find(m_SpecialPieceTriggerScoreWeights, (pair) =>
                {
                    return pair.SpecialPieceType == specialPieceType;
                });

                if(scorePair != null)
                {
                    return scorePair.Score;
                }
            }

            return 0;
        }


        /// <summary>
        /// Shared by every per-level table, with 1-based levels clamped to the last entry: for {10,
        /// 20, 30}, level 2 reads 20, while level 5 becomes index 4, is clamped to index 2 and
        /// reads 30.
        /// </summary>
        public static int GetScore(int[] scores, int level)
        {
            // by default level should always start at 1
            level--;

            // This runs after the decrement, so a level of 0 or lower, a null table or an empty
            // table all give 0 instead of an index error.
            if (scores == null || scores.Length == 0 || level < 0)
            {
                return 0;
            }
            return scores[Mathf.Min(level, scores.Length - 1)];
        }
    }
}

/*
 * Copies a puzzle level's star score thresholds and expected win percentage, and turns a raw score
 * into a fractional star level by interpolating between neighbouring thresholds.
 */
using System;
using System.Collections.Generic;

namespace leash.game.progress
{
	public class LevelMetadata
	{
        private LevelMetadata()
        {
        }

        public List<int> StarScores
        {
            get;
            private set;
        }

        public float ExpectedWinPercentage
        {
            get;
            private set;
        }

		public static LevelMetadata Create(PuzzleLevel puzzleLevel)
		{
			LevelMetadata levelMetadata = new LevelMetadata();
            levelMetadata.StarScores = new List<int>(puzzleLevel.m_StarScores);
            levelMetadata.ExpectedWinPercentage = puzzleLevel.m_ExpectedWinPercentage;

			return levelMetadata;
		}

        /// <summary>
        /// Finds the first threshold at or above the score, then adds that index to the progress
        /// from the previous threshold (or 0). With StarScores [100,200,300], a score of 150 stops
        /// at index 1, giving 1 + 0.5 = 1.5; a score of 350 passes every threshold and returns the
        /// fixed 3.00001.
        /// </summary>
        public float CalculateStarLevel(int score)
        {
            int higherScoreIndex = 0;
            while (score > this.StarScores[higherScoreIndex])
            {
                ++higherScoreIndex;
                if (higherScoreIndex >= this.StarScores.Count)
                {
                    return 3.00001f;
                }
            }

            float lowerScore = higherScoreIndex != 0 ? this.StarScores[higherScoreIndex - 1] : 0;
            float higherScore = this.StarScores[higherScoreIndex];

            float progress = (float)score;

            return higherScoreIndex + UnityEngine.Mathf.InverseLerp(lowerScore, higherScore, progress);
        }
	}
}

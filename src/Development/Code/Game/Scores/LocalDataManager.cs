/*
 * Defines an immutable user ID and score pair, and an internal holder for a list of them whose
 * field is readonly while its contents stay editable.
 */
using System.Collections.Generic;
using leash.core.storage;
namespace leash.game.scores
{
    public struct HighScoreEntry
    {
        public readonly string UserId;
        public readonly int Score;

        public HighScoreEntry(string userId, int score)
        {
            UserId = userId;
            Score = score;
        }
    }
    
    internal class LevelHighScores
    {
        public readonly List<HighScoreEntry> ScoreEntries = new List<HighScoreEntry>();
    }
}

/*
 * Declares the score subsystem: per-level user ids, high scores, ranks and scores by level index,
 * each user's map level, and friends' Orange Throne progress. List results fill caller-supplied
 * collections, capped by max, which defaults to int.MaxValue.
 */
using System;
using System.Collections.Generic;
using leash.core.subsystems;

namespace leash.game.scores
{
	public interface IScoreManager : ISubsystem
	{
		event Action Updated;

		void GetUsersAtLevel(int levelIndex, ICollection<string> userIds);

		void GetHighScoresForLevel(int levelIndex, ICollection<HighScoreEntry> scores, int max = int.MaxValue);

		int GetHighScoresCountForLevel(int levelIndex);

		int GetRankForUser(int levelIndex, string userId);

		int GetScoreForUser(int levelIndex, string userId);

		int GetMapLevelNumberForUser(string userId);

		void GetFriendOrangeThroneProgress(ICollection<OrangeThroneProgressEntry> orangeThroneProgressCollection, int max = int.MaxValue);
	}
}

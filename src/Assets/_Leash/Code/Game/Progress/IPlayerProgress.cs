/*
 * Declares the main map progress subsystem: chapters, round history, and lookups for the last
 * completed and furthest unlocked level or chapter, by overall index or by chapter and level
 * index. Build, Reinitialize and RebuildAllMetadata report success as a bool. Counts cover total,
 * available and hidden levels.
 */
using System.Collections.Generic;
using leash.core.subsystems;

namespace leash.game.progress
{
	public interface IPlayerProgress : ISubsystem
	{
		List<ChapterRuntime>		Chapters						{ get; }
		RoundHistoryTracker			RoundHistory					{ get; } 
		bool						HasReachedPushMilestone			{ get; set; }

		LevelRuntime GetLastCompletedLevel();

		int GetLastCompletedLevelIndex();

		LevelRuntime GetFurthestUnlockedLevel();

		ChapterRuntime GetFurthestUnlockedChapter();

		/// <summary>
		/// availableLevelsOnly defaults to true, so a call without it limits the lookup to
		/// available levels.
		/// </summary>
		LevelRuntime GetLevelFromOverallIndex(int levelIndex, bool availableLevelsOnly = true);

		LevelRuntime GetLevelFromChapterIndex(int chapterIndex, int levelIndex, bool clamp = false);

		int GetTotalStarCount();

		void SimulateLevelProgressUpToIndex(int index);

		ChapterRuntime GetCurrentActiveViralGateChapter();

		LevelRuntime GetNextCharacterIntroductionLevel(int startingIndex, int endingIndex);

		int GetHiddenLevelCount();

		int GetTotalLevelCount();

		int GetTotalAvailableLevelCount();

		int GetStoredFurthestUnlockedChapterIndex();

		bool HasCompletedFTUELevels();

		bool Build();
		bool Reinitialize();
		void ClearPersistentData();

		bool RebuildAllMetadata();

		void FixMissingEndOfChapterScores();

		void ShowHiddenLevels();

		void UpdatePushNotificationMilestoneState(int levelIndex);
	}
}

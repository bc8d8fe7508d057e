using System;
using System.Collections.Generic;

using com.ea.pets.model.proto;

namespace leash.game.progress
{
	/// <summary>
	/// Helpers over the saved progress: merging two saves, and the level numbering of older saves.
	/// </summary>
	public static class PlayerProgressTools
	{
		// Merges two saves level by level, keeping the better result of each.
		public static PlayerProgressSaveData MergePlayerProgress(PlayerProgressSaveData a, PlayerProgressSaveData b)
		{
			if (a == null)
			{
				return b;
			}
			if (b == null)
			{
				return a;
			}

			PlayerProgressSaveData merged = new PlayerProgressSaveData();
			int chapterCount = Math.Max(a.Chapters.Count, b.Chapters.Count);
			for (int i = 0; i < chapterCount; ++i)
			{
				merged.Chapters.Add(MergeChapter(i < a.Chapters.Count ? a.Chapters[i] : null, i < b.Chapters.Count ? b.Chapters[i] : null));
			}
			merged.OrangeThrone = MergeOrangeThrone(a.OrangeThrone, b.OrangeThrone);
			return merged;
		}

		private static ChapterSaveData MergeChapter(ChapterSaveData a, ChapterSaveData b)
		{
			if (a == null || b == null)
			{
				return a ?? b;
			}

			ChapterSaveData merged = new ChapterSaveData();
			MergeLevels(a.Levels, b.Levels, merged.Levels);
			MergeLevels(a.ChallengeLevels, b.ChallengeLevels, merged.ChallengeLevels);
			merged.GatePassed = a.GatePassed || b.GatePassed;
			if (!merged.GatePassed)
			{
				// The earlier of two running gate timers wins.
				long aTime = a.GateCompletionTime;
				long bTime = b.GateCompletionTime;
				merged.GateCompletionTime = (aTime == 0 || (bTime != 0 && bTime < aTime)) ? bTime : aTime;
			}
			return merged;
		}

		private static void MergeLevels(List<LevelSaveData> a, List<LevelSaveData> b, List<LevelSaveData> merged)
		{
			int count = Math.Max(a.Count, b.Count);
			for (int i = 0; i < count; ++i)
			{
				LevelSaveData levelA = i < a.Count ? a[i] : null;
				LevelSaveData levelB = i < b.Count ? b[i] : null;
				LevelSaveData level = new LevelSaveData();
				level.Scores = Math.Max(levelA != null ? levelA.Scores : 0, levelB != null ? levelB.Scores : 0);
				level.Stars = Math.Max(levelA != null ? levelA.Stars : 0, levelB != null ? levelB.Stars : 0);
				merged.Add(level);
			}
		}

		// The save of the later event wins; within one event, the one further along.
		private static OrangeThroneSaveData MergeOrangeThrone(OrangeThroneSaveData a, OrangeThroneSaveData b)
		{
			if (a == null || b == null)
			{
				return a ?? b;
			}
			if (a.EventID != b.EventID)
			{
				return a.EventID > b.EventID ? a : b;
			}
			if (a.AccumulatedCarrots != b.AccumulatedCarrots)
			{
				return a.AccumulatedCarrots > b.AccumulatedCarrots ? a : b;
			}
			return a.LevelsCompleted >= b.LevelsCompleted ? a : b;
		}

		// Older saves number levels by their puzzle index in PuzzleLevelGame; the saga numbers them in chapter order.
		// Returns -1 for a puzzle index that no chapter plays.
		public static int GetLevelIndexFromOldTuningIndex(int oldIndex)
		{
			List<int> order = GetOldTuningOrder();
			if (order == null)
			{
				return oldIndex;
			}
			return order.IndexOf(oldIndex);
		}

		// The puzzle index in older saves of a level of the saga.
		public static int GetOldTuningIndexFromLevelIndex(int levelIndex)
		{
			List<int> order = GetOldTuningOrder();
			if (order == null)
			{
				return levelIndex;
			}
			return (levelIndex >= 0 && levelIndex < order.Count) ? order[levelIndex] : -1;
		}

		// The puzzle indices of the old chapters, in the order they were played; null without old tuning.
		private static List<int> GetOldTuningOrder()
		{
			PuzzleLevelGame game = PuzzleLevelGame.Instance;
			if (game == null || game.m_AllChapters == null || game.m_ChapterOrder == null || game.m_ChapterOrder.Count == 0)
			{
				return null;
			}

			List<int> order = new List<int>();
			foreach (int chapterIndex in game.m_ChapterOrder)
			{
				if (chapterIndex >= 0 && chapterIndex < game.m_AllChapters.Length && game.m_AllChapters[chapterIndex].m_PuzzleIndices != null)
				{
					order.AddRange(game.m_AllChapters[chapterIndex].m_PuzzleIndices);
				}
			}
			return order;
		}
	}
}

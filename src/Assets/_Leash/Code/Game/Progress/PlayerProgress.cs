using System;
using System.Collections;
using System.Collections.Generic;

using com.ea.pets.model.proto;
using leash.core.config;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.puzzle;
using leash.game.resourcemanager;
using leash.game.usermanager;
using leash.game.util;

namespace leash.game.progress
{
	/// <summary>
	/// The player's saga progress: the chapters and levels of PuzzleLevelConfig, with the stars,
	/// scores and gates the player's save data holds.
	/// </summary>
	public class PlayerProgress : ISubsystem, IPlayerProgress
	{
		public const string SYNCED_GOLDEN_HEART_START_DATE_KEY = "SyncedGoldenHeartStartDate";
		public const string SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY = "SyncedGoldenHeartDurationHours";
		public const string RESET_GOLDEN_HEART_START_DATE_IF_IN_THE_FUTURE_KEY = Config.Keys.ResetGoldenHeartStartDateIfInTheFuture;

		private const string kStoredFurthestChapterKey = "UnlockedLevelSet";
		private const int kDefaultIntroductoryLevelCount = 3;

		private static readonly LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "PlayerProgress");
		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

		private readonly ZEventBank m_EventBank = new ZEventBank();
		private readonly List<ChapterRuntime> m_Chapters = new List<ChapterRuntime>();
		private readonly RoundHistoryTracker m_RoundHistory = new RoundHistoryTracker();
		private PlayerProgressSaveData m_PersistentData;
		private bool m_ShowHiddenLevels;
		private int m_KnownFurthestLevelIndex = -1;

		public List<ChapterRuntime> Chapters { get { return m_Chapters; } }
		public RoundHistoryTracker RoundHistory { get { return m_RoundHistory; } }
		public bool HasReachedPushMilestone { get; set; }

		// The number of levels that count as the game's introduction.
		public static int GetIntroductoryLevelCount()
		{
			return Config.getValue<int>(Config.Keys.IntroductoryLevelCount, kDefaultIntroductoryLevelCount);
		}

		#region ISubsystem
		public Type[] GetDependencies()
		{
			return new Type[]
			{
				typeof(IUserManager),
				typeof(IGameConfigManager),
				typeof(leash.core.swrve.ISwrve),	// the chapters' viral gates read their Swrve variation
			};
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			m_EventBank.Add(
				ZEventBank.Listener<UserLoaded>(OnUserDataChanged),
				ZEventBank.Listener<OfflineUserRestored>(OnUserDataChanged),
				ZEventBank.Listener<GameStateLoadedSuccessEvent>(OnUserDataChanged),
				ZEventBank.Listener<UnlockLevelsEvent>(OnUnlockLevels),
				ZEventBank.Listener<ProgressRoundOverCalculated>(OnRoundOverCalculated));

			if (!Reinitialize())
			{
				yield return InitializeResult.Failure;
			}

			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
			m_EventBank.RemoveAll();
		}
		#endregion

		#region Build
		// Builds the chapter and level runtimes from the level config.
		public bool Build()
		{
			PuzzleLevelConfig config = ConfigAsset<PuzzleLevelConfig>.Instance;
			if (config == null)
			{
				Log.Error("Build", "No PuzzleLevelConfig to build the chapters from.");
				return false;
			}

			bool useTestChapters = TestSetup.Get != null && TestSetup.Get.m_TestChapters && config.TestChapters.Count > 0;
			List<PuzzleLevelConfig.ChapterData> chapters = useTestChapters ? config.TestChapters : config.Chapters;

			m_Chapters.Clear();
			int levelIndex = 0;
			int mapNodeIndex = 0;
			for (int i = 0; i < chapters.Count; ++i)
			{
				PuzzleLevelConfig.ChapterData chapterData = chapters[i];
				if (chapterData == null || chapterData.ChapterVariants.Count == 0)
				{
					Log.Error("Build", "Chapter {0} has no variant.", i);
					return false;
				}

				ChapterRuntime chapter = new ChapterRuntime();
				if (!chapter.Build(chapterData.ChapterVariants[0], i, levelIndex, mapNodeIndex))
				{
					return false;
				}
				if (chapter.Levels.Count == 0)
				{
					Log.Error("Build", "Chapter {0} has no levels.", i);
					return false;
				}

				m_Chapters.Add(chapter);
				levelIndex += chapter.Levels.Count;
				mapNodeIndex = chapter.LastMapNodeIndex + 1;
			}

			if (m_Chapters.Count == 0)
			{
				Log.Error("Build", "The level config has no chapters.");
				return false;
			}

			ApplyHiddenLevels();
			return true;
		}

		// Rebuilds from the config and reloads the player's data; keeps the server-saved properties.
		public bool Reinitialize()
		{
			if (!Build())
			{
				return false;
			}

			if (GameSystems.Get<IResourceManager>() != null && !RebuildAllMetadata())
			{
				return false;
			}

			if (!InitializePersistentDataFromCurrentPlayerState())
			{
				return false;
			}

			StoreFurthestUnlockedChapter();
			return true;
		}

		public bool RebuildAllMetadata()
		{
			foreach (LevelRuntime level in AllLevels(true))
			{
				if (!level.BuildMetadata())
				{
					return false;
				}
			}
			return true;
		}

		// Hides the last levels of the game until their content is announced.
		private void ApplyHiddenLevels()
		{
			int hideCount = m_ShowHiddenLevels ? 0 : Config.getValue<int>(Config.Keys.HideLastNLevels, 0);
			int total = GetTotalLevelCount();
			foreach (LevelRuntime level in AllLevels(false))
			{
				level.IsAvailable = level.OverallLevelIndex < total - hideCount;
			}
		}

		public void ShowHiddenLevels()
		{
			m_ShowHiddenLevels = true;
			ApplyHiddenLevels();
			ZEventSystem.Raise(new UnlockLevelsEvent());
		}
		#endregion

		#region Persistent data
		private bool InitializePersistentDataFromCurrentPlayerState()
		{
			ICurrentUser user = zCurrentUser.instance;
			PlayerStateDTO playerState = user != null ? user.GetPlayerStateDTO() : null;
			if (playerState == null)
			{
				Log.Error("InitializePersistentDataFromCurrentPlayerState", "Current user has a null playerstate.");
				return false;
			}

			if (playerState.PlayerProgress == null)
			{
				playerState.PlayerProgress = new PlayerProgressSaveData();
				ConvertLegacyProgress(playerState);
			}

			return InitializePersistentData(playerState.PlayerProgress);
		}

		private bool InitializePersistentData(PlayerProgressSaveData saveData)
		{
			m_PersistentData = saveData;
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				if (i >= saveData.Chapters.Count)
				{
					saveData.Chapters.Add(new ChapterSaveData());
				}

				if (!m_Chapters[i].InitializePersistentData(saveData.Chapters[i]))
				{
					return false;
				}
			}

			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				m_Chapters[i].CheckForGateCompletion();
			}
			return true;
		}

		// Older saves kept a score and a star count a level; they become the chapters' level data.
		private void ConvertLegacyProgress(PlayerStateDTO playerState)
		{
			if (playerState.LevelHighScores.Count == 0)
			{
				return;
			}

			ProgressFixup fixup = new ProgressFixup(PuzzleLevelGame.Instance);
			foreach (ChapterRuntime chapter in m_Chapters)
			{
				ChapterSaveData chapterData = new ChapterSaveData();
				foreach (LevelRuntime level in chapter.Levels)
				{
					int legacyIndex = PlayerProgressTools.GetOldTuningIndexFromLevelIndex(level.OverallLevelIndex);
					int score;
					int stars;
					fixup.GetFixedScoreAndStarValues(legacyIndex, true, playerState.LevelHighScores, playerState.LevelStarCounts, out score, out stars);
					chapterData.Levels.Add(new LevelSaveData { Scores = score, Stars = stars });
				}
				chapterData.GatePassed = chapter.LastLevel.OverallLevelIndex < playerState.LastCompletedLevelIndex;
				playerState.PlayerProgress.Chapters.Add(chapterData);
			}
		}

		public void ClearPersistentData()
		{
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				m_Chapters[i].ClearPersistentData();
			}
			StoreFurthestUnlockedChapter();
			ZEventSystem.Raise(new UnlockLevelsEvent());
		}

		public void FixMissingEndOfChapterScores()
		{
			if (GetLastCompletedLevel() == null)
			{
				return;
			}
			new ProgressFixup(PuzzleLevelGame.Instance).FixMissingEndOfChapterScores(this);
		}

		private void OnUserDataChanged(ZGameEvent e)
		{
			if (InitializePersistentDataFromCurrentPlayerState())
			{
				StoreFurthestUnlockedChapter();
			}
		}

		private void OnUnlockLevels(UnlockLevelsEvent e)
		{
			StoreFurthestUnlockedChapter();
		}

		// A won round that moves the player on unlocks the next level.
		private void OnRoundOverCalculated(ProgressRoundOverCalculated e)
		{
			LevelRuntime furthest = GetFurthestUnlockedLevel();
			if (furthest != null && furthest.OverallLevelIndex != m_KnownFurthestLevelIndex)
			{
				ZEventSystem.Raise(new UnlockLevelsEvent());
			}
		}

		private void StoreFurthestUnlockedChapter()
		{
			LevelRuntime furthest = GetFurthestUnlockedLevel();
			m_KnownFurthestLevelIndex = furthest != null ? furthest.OverallLevelIndex : -1;
			ChapterRuntime chapter = furthest != null ? furthest.ContainingChapter : null;
			ICurrentUser user = zCurrentUser.instance;
			if (chapter != null && user != null)
			{
				user.setInt(kStoredFurthestChapterKey, chapter.ChapterIndex, UserDataStore.LocalAndServer);
			}
		}
		#endregion

		#region Queries
		// The levels of every chapter in order, and their challenge levels if asked.
		private IEnumerable<LevelRuntime> AllLevels(bool includeChallengeLevels)
		{
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				foreach (LevelRuntime level in m_Chapters[i].GetAllLevels(includeChallengeLevels))
				{
					yield return level;
				}
			}
		}

		public LevelRuntime GetFurthestUnlockedLevel()
		{
			LevelRuntime furthest = null;
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				ChapterRuntime chapter = m_Chapters[i];
				for (int j = 0; j < chapter.Levels.Count; ++j)
				{
					LevelRuntime level = chapter.Levels[j];
					if (!level.IsAvailable)
					{
						return furthest ?? level;
					}
					if (!level.HasProgress)
					{
						return level;
					}
					furthest = level;
				}

				// A chapter whose gate is still closed holds the player at its last level.
				if (chapter.HasViralGate && !chapter.GatePassed)
				{
					return chapter.LastLevel;
				}
			}
			return furthest;
		}

		public ChapterRuntime GetFurthestUnlockedChapter()
		{
			LevelRuntime level = GetFurthestUnlockedLevel();
			return level != null ? level.ContainingChapter : null;
		}

		public int GetStoredFurthestUnlockedChapterIndex()
		{
			ChapterRuntime chapter = GetFurthestUnlockedChapter();
			int current = chapter != null ? chapter.ChapterIndex : 0;
			ICurrentUser user = zCurrentUser.instance;
			return user != null ? user.getInt(kStoredFurthestChapterKey, current, UserDataStore.LocalAndServer) : current;
		}

		public LevelRuntime GetLastCompletedLevel()
		{
			LevelRuntime last = null;
			foreach (LevelRuntime level in AllLevels(false))
			{
				if (!level.HasProgress)
				{
					break;
				}
				last = level;
			}
			return last;
		}

		public int GetLastCompletedLevelIndex()
		{
			LevelRuntime level = GetLastCompletedLevel();
			return level != null ? level.OverallLevelIndex : -1;
		}

		public LevelRuntime GetLevelFromOverallIndex(int levelIndex, bool availableLevelsOnly = true)
		{
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				LevelRuntime level = m_Chapters[i].GetLevelFromOverallIndex(levelIndex);
				if (level != null)
				{
					return (availableLevelsOnly && !level.IsAvailable) ? null : level;
				}
			}
			return null;
		}

		public LevelRuntime GetLevelFromChapterIndex(int chapterIndex, int levelIndex, bool clamp = false)
		{
			if (m_Chapters.Count == 0)
			{
				return null;
			}

			if (clamp)
			{
				chapterIndex = Math.Max(0, Math.Min(chapterIndex, m_Chapters.Count - 1));
			}
			if (chapterIndex < 0 || chapterIndex >= m_Chapters.Count)
			{
				return null;
			}

			List<LevelRuntime> levels = m_Chapters[chapterIndex].Levels;
			if (clamp)
			{
				levelIndex = Math.Max(0, Math.Min(levelIndex, levels.Count - 1));
			}
			return (levelIndex >= 0 && levelIndex < levels.Count) ? levels[levelIndex] : null;
		}

		public int GetTotalStarCount()
		{
			int stars = 0;
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				stars += m_Chapters[i].GetTotalStarsInChapter();
			}
			return stars;
		}

		public ChapterRuntime GetCurrentActiveViralGateChapter()
		{
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				ChapterRuntime chapter = m_Chapters[i];
				if (!chapter.LastLevel.HasProgress)
				{
					return null;
				}
				if (chapter.HasViralGate && !chapter.GatePassed)
				{
					return chapter;
				}
			}
			return null;
		}

		public LevelRuntime GetNextCharacterIntroductionLevel(int startingIndex, int endingIndex)
		{
			foreach (LevelRuntime level in AllLevels(false))
			{
				if (level.OverallLevelIndex >= startingIndex && level.OverallLevelIndex <= endingIndex && level.Tuning.IsCharacterIntroducedInLevel)
				{
					return level;
				}
			}
			return null;
		}

		public int GetHiddenLevelCount()
		{
			return GetTotalLevelCount() - GetTotalAvailableLevelCount();
		}

		public int GetTotalLevelCount()
		{
			int count = 0;
			for (int i = 0; i < m_Chapters.Count; ++i)
			{
				count += m_Chapters[i].Levels.Count;
			}
			return count;
		}

		public int GetTotalAvailableLevelCount()
		{
			int count = 0;
			foreach (LevelRuntime level in AllLevels(false))
			{
				if (level.IsAvailable)
				{
					++count;
				}
			}
			return count;
		}

		public bool HasCompletedFTUELevels()
		{
			int ftueLevelCount = Config.getValue<int>(Config.Keys.CompleteFTUELevel, GameConstants.kLastFTUELevel);
			return GetLastCompletedLevelIndex() + 1 >= ftueLevelCount;
		}
		#endregion

		#region Changes
		// Gives the player one star on every level before the index and opens the gates on the way.
		public void SimulateLevelProgressUpToIndex(int index)
		{
			foreach (LevelRuntime level in AllLevels(false))
			{
				if (level.OverallLevelIndex >= index)
				{
					break;
				}
				if (!level.HasProgress)
				{
					level.Stars = 1;
					level.Score = (level.Metadata != null && level.Metadata.StarScores.Count > 0) ? level.Metadata.StarScores[0] : 1;
				}
				if (level.IsLastLevelInChapter && level.OverallLevelIndex + 1 < index)
				{
					level.ContainingChapter.GatePassed = true;
				}
			}

			ZEventSystem.Raise(new UnlockLevelsEvent());
		}

		// The config lists the level numbers at which the player is asked to turn on notifications.
		public void UpdatePushNotificationMilestoneState(int levelIndex)
		{
			string milestones = Config.getValue<string>(Config.Keys.PushNotificationMilestones, string.Empty);
			if (string.IsNullOrEmpty(milestones))
			{
				return;
			}

			foreach (string token in milestones.Split(','))
			{
				int milestone;
				if (int.TryParse(token.Trim(), out milestone) && milestone == levelIndex)
				{
					HasReachedPushMilestone = true;
					return;
				}
			}
		}
		#endregion
	}
}

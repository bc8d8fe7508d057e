using System;
using System.Collections.Generic;

using UnityEngine;

using leash.core.logging;

/// <summary>
/// The game's achievements (Resources/AchievementInfo): each type with its Google Play id and goal,
/// and the player's local progress towards each, kept in the "AchievementsState" user key.
/// </summary>
public class AchievementInfo : ScriptableObject
{
	private const string kStateKey = "AchievementsState";

	private static readonly LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Social, "AchievementInfo");

	public enum AchievementType
	{
		GlobalPointsScored,
		MaxScoreLow,
		MaxScoreMed,
		Collect100Stars,
		Collect300Stars,
		Collect600Stars,
		FriendsPlaying,
		SendLives,
		PlayFetch,
		PowerupsUsed,
		ParakeetsCreate,
		DoubleColorBomb,
		ColorBombXColorPainter,
		ParakeetXColorBomb,
		DefeatSnowball,
		CompleteAllRewardTiers,
		ChloeCakeLow,
		ChloeCakeMed,
		DukeBonesLow,
		DukeBonesMed,
		GidgetDropperLow,
		GidgetDropperMed,
		LeonardRecipeLow,
		LeonardRecipeMed,
		MelSquirrelLow,
		MelSquirrelMed,
		SnowballCarrotLow,
		SnowballCarrotMed,
	}

	[Serializable]
	public class Achievement
	{
		public AchievementType m_Achievement;
		public string m_GooglePlayID;
		public uint m_AchievementGoal;
	}

	[Serializable]
	public class AchievementProgress
	{
		public AchievementType m_Achievement;
		public uint Progress;
		public uint Goal;
		public bool Completed;

		// The goal was reached before the latest update, so the completion has been reported already.
		public bool IsComplete
		{
			get { return Completed; }
		}

		public void Apply(uint progress)
		{
			Completed = Progress >= Goal;
			Progress = Math.Min(progress, Goal);
		}
	}

	public List<Achievement> m_Achievements = new List<Achievement>();

	private Dictionary<AchievementType, AchievementProgress> m_Progress;

	// Reads the player's saved progress for every achievement.
	public void Initialize()
	{
		m_Progress = new Dictionary<AchievementType, AchievementProgress>();

		// Saved as "Type=Progress" entries separated by commas.
		string saved = ZUserKeys.GetString(kStateKey, string.Empty);
		foreach (string entry in saved.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = entry.Split('=');
			AchievementType type;
			uint value;
			if (parts.Length == 2 && Enum.TryParse(parts[0], out type) && uint.TryParse(parts[1], out value))
			{
				AchievementProgress progress = new AchievementProgress();
				progress.m_Achievement = type;
				progress.Progress = value;
				m_Progress[type] = progress;
			}
		}

		foreach (Achievement achievement in m_Achievements)
		{
			AchievementProgress progress;
			if (!m_Progress.TryGetValue(achievement.m_Achievement, out progress))
			{
				progress = new AchievementProgress();
				progress.m_Achievement = achievement.m_Achievement;
				m_Progress[achievement.m_Achievement] = progress;
			}
			progress.Goal = achievement.m_AchievementGoal;
			progress.Completed = progress.Progress >= progress.Goal;
		}
	}

	public void SaveLocalAchievementProgress()
	{
		if (m_Progress == null)
		{
			return;
		}

		List<string> entries = new List<string>();
		foreach (AchievementProgress progress in m_Progress.Values)
		{
			entries.Add(progress.m_Achievement + "=" + progress.Progress);
		}
		ZUserKeys.SetString(kStateKey, string.Join(",", entries));
		ZUserKeys.Save();
	}

	public Achievement GetAchievement(AchievementType type)
	{
		return m_Achievements.Find(a => a.m_Achievement == type);
	}

	public Achievement GetAchievementDataUsingStringkey(string googlePlayId)
	{
		return m_Achievements.Find(a => a.m_GooglePlayID == googlePlayId);
	}

	public AchievementProgress GetAchievementProgressEntry(AchievementType type)
	{
		AchievementProgress progress = null;
		if (m_Progress != null)
		{
			m_Progress.TryGetValue(type, out progress);
		}
		return progress;
	}

	// True while the achievement exists and is not yet complete.
	public bool ShouldUpdateAchievement(AchievementType type)
	{
		AchievementProgress progress = GetAchievementProgressEntry(type);
		return progress != null && !progress.IsComplete;
	}

	public AchievementProgress UpdateLocalAchievementDataEntry(AchievementType type, int increment)
	{
		AchievementProgress progress = GetAchievementProgressEntry(type);
		if (progress == null)
		{
			s_LogEmitter.Warning("UpdateLocalAchievementDataEntry", "No achievement of type {0}.", type);
			return null;
		}

		long value = (long)progress.Progress + increment;
		progress.Apply((uint)Math.Max(0L, Math.Min(value, progress.Goal)));
		return progress;
	}

	public AchievementProgress SetLocalAchievementDataEntry(AchievementType type, int value)
	{
		AchievementProgress progress = GetAchievementProgressEntry(type);
		if (progress == null)
		{
			s_LogEmitter.Warning("SetLocalAchievementDataEntry", "No achievement of type {0}.", type);
			return null;
		}

		// Progress only grows; the goal caps it.
		uint capped = (uint)Math.Max(0L, Math.Min((long)value, (long)progress.Goal));
		progress.Apply(Math.Max(capped, progress.Progress));
		return progress;
	}
}

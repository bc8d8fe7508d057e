// Stand-in for Unity's UnityEngine.Social and the UnityEngine.SocialPlatforms interfaces it hands out (the default platform is signed out and answers nothing).
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	// Only what the game calls through Social.Active.
	public interface ISocialPlatform
	{
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
	}

	// The platform Social.Active answers until a plug-in replaces it: nothing is reported or loaded.
	internal sealed class StandInLocalPlatform : ISocialPlatform
	{
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievement[0]);
			}
		}

		public void ShowAchievementsUI()
		{
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		private static ISocialPlatform s_Active;

		public static ISocialPlatform Active
		{
			get
			{
				if (s_Active == null)
				{
					s_Active = new StandInLocalPlatform();
				}
				return s_Active;
			}
			set { s_Active = value; }
		}
	}
}

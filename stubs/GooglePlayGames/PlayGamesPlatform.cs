// Stand-in for Google Play Games plug-in for Unity's GooglePlayGames.PlayGamesPlatform (sign-in, achievements).
// Plain and offline: not signed in until the game asks; then sign-in fails (the code's failure path) unless a test set
// StandInSignInSucceeds. Achievement reports are recorded in StandInAchievementReports. Callbacks run at once.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		// Host/test API (not the plug-in's): whether a sign-in the game asks for succeeds (default: it fails, as if the player backed out).
		public static bool StandInSignInSucceeds { get; set; }

		// Host/test API: the player id of a successful sign-in, and the server auth code handed out then.
		public const string StandInUserId = "g01234567890123456789";
		public const string StandInServerAuthCode = "STAND-IN-SERVER-AUTH-CODE";

		/// <summary>An achievement report the game sent (an entry of StandInAchievementReports).</summary>
		public class StandInAchievementReport
		{
			public string AchievementId;
			public bool Increment;          // true: IncrementAchievement by Steps; false: ReportProgress to Progress
			public double Progress;
			public int Steps;
			public bool Accepted;           // false when not signed in (the callback got false)
		}

		// Host/test API: every achievement report the game sent, in order.
		public static readonly List<StandInAchievementReport> StandInAchievementReports = new List<StandInAchievementReport>();

		// Host/test API: how many times the game asked for a sign-in, and for the achievements UI.
		public static int StandInAuthenticateCount { get; private set; }
		public static int StandInShowAchievementsUICount { get; private set; }

		// Host/test API: signs out and forgets everything recorded; StandInSignInSucceeds goes back to false.
		public static void StandInReset()
		{
			StandInSignInSucceeds = false;
			StandInAchievementReports.Clear();
			StandInAuthenticateCount = 0;
			StandInShowAchievementsUICount = 0;
			s_Instance = null;
		}

		private static PlayGamesPlatform s_Instance;
		private bool m_Authenticated;

		private PlayGamesPlatform()
		{
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new PlayGamesPlatform();
				}
				return s_Instance;
			}
		}

		// The configuration asks for nothing that the stand-in does differently.
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public void Authenticate(Action<bool> callback, bool silent)
		{
			StandInAuthenticateCount++;
			m_Authenticated = StandInSignInSucceeds;
			if (callback != null)
			{
				callback(m_Authenticated);
			}
		}

		public void Authenticate(Action<bool> callback)
		{
			Authenticate(callback, false);
		}

		public bool IsAuthenticated()
		{
			return m_Authenticated;
		}

		public void SignOut()
		{
			m_Authenticated = false;
		}

		public string GetUserId()
		{
			return m_Authenticated ? StandInUserId : "0";
		}

		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
		{
			if (m_Authenticated)
			{
				callback(CommonStatusCodes.Success, StandInServerAuthCode);
			}
			else
			{
				callback(CommonStatusCodes.SignInRequired, null);
			}
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			StandInAchievementReport report = new StandInAchievementReport();
			report.AchievementId = achievementID;
			report.Progress = progress;
			report.Accepted = m_Authenticated;
			StandInAchievementReports.Add(report);
			if (callback != null)
			{
				callback(report.Accepted);
			}
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			StandInAchievementReport report = new StandInAchievementReport();
			report.AchievementId = achievementID;
			report.Increment = true;
			report.Steps = steps;
			report.Accepted = m_Authenticated;
			StandInAchievementReports.Add(report);
			if (callback != null)
			{
				callback(report.Accepted);
			}
		}

		// The stand-in holds no achievements on the server side: the game's local progress stands.
		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null)
			{
				callback(new IAchievement[0]);
			}
		}

		public void ShowAchievementsUI()
		{
			StandInShowAchievementsUICount++;
		}
	}
}

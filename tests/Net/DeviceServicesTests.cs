using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Facebook.Unity;
using GameServer;
using leash.core.config;
using leash.core.facebook;
using leash.core.location;
using leash.core.network;
using leash.core.shutdown;
using leash.core.subsystems;
using leash.core.time;
using leash.game.sync;
using leash.game.usermanager;
using leash.renrobexplugin;
using Pets.Tests.Social;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Net
{
	public class DeviceServicesTests
	{
		// The device's side of the game's plug-in, as the host plays it, keeping the calls the game makes.
		public class RecordingDevice : DispatchProxy
		{
			public static readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

			public static void Install()
			{
				Calls.Clear();
				typeof(RenrobexPlugin).GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Create<IRenrobexPlugin, RecordingDevice>());
			}

			protected override object Invoke(MethodInfo method, object[] args)
			{
				Calls.Add(new KeyValuePair<string, object[]>(method.Name, args));
				if (method.Name == "getBundleVersion")
				{
					return Host.Device.kBundleVersion;
				}
				return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
			}
		}

		[Fact]
		public void SyncManagerUpdatesFacebookOnLogInAndAgainWhenItsTenMinuteTimerFires()
		{
			SocialGame.Start(typeof(ISyncManager), typeof(ITimerManager));
			try
			{
				int updates = 0;
				SocialGame.Facebook.Updated += r => updates++;
				LogInResult? login = null;
				SocialGame.Facebook.LogIn(r => login = r);
				SocialGame.RunUntil(() => login.HasValue && updates == 1);

				// The refresh timer the update set, fired as the timer manager fires it when its time comes.
				IList timers = (IList)GameSystems.Get<ITimerManager>().GetType().GetField("m_Timers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameSystems.Get<ITimerManager>());
				object timer = null;
				foreach (object t in timers)
				{
					Delegate callback = (Delegate)t.GetType().GetField("Callback").GetValue(t);
					if (callback.Target is SyncManager)
					{
						timer = t;
					}
				}
				Assert.NotNull(timer);
				DateTime due = (DateTime)timer.GetType().GetField("TargetTime").GetValue(timer);
				Assert.InRange((due - AppTime.Now).TotalMinutes, 9.9, 10);
				((Action<DateTime>)timer.GetType().GetField("Callback").GetValue(timer))(due);
				SocialGame.RunUntil(() => updates == 2);
			}
			finally
			{
				SocialGame.Stop();
			}
		}

		[Fact]
		public void LocationManagerAnswersTheSessionsCountryAndKeepsItForLater()
		{
			UserGame.Reset();
			GameServerStandIn server = UserGame.Server;
			server.Country = "FR";
			try
			{
				Assert.True(UserGame.Start(typeof(ILocationManager), typeof(IUserManager), typeof(IAuthenticationManager)));
				ILocationManager location = UserGame.Get<ILocationManager>();
				Authentication.Logout();
				Assert.Equal("ZZ", location.GetGeoLocatedCountry());

				bool? signedIn = null;
				Authentication.LoginUser(ok => signedIn = ok, false);
				UserGame.RunUntil(() => signedIn.HasValue);
				Assert.Equal("FR", location.GetGeoLocatedCountry());

				Authentication.Logout();
				Assert.Equal("FR", location.GetGeoLocatedCountry());
			}
			finally
			{
				server.Country = "US";
			}
		}

		// The app's object once the config is in: the installed version kept, a small memory flagged, and an update
		// required when the config's minimum version is above the installed one.
		[Fact]
		public void TheApplicationKeepsItsVersionFlagsLowMemoryAndAsksForAnUpdateBelowTheMinimumVersion()
		{
			UserGame.Reset();
			UserGame.EditAppConfig(c => c["gameConfigOverrides"] = new Newtonsoft.Json.Linq.JObject { ["MinVersion"] = "1.2.0" });
			SystemInfo.systemMemorySize = 512;
			try
			{
				Assert.True(UserGame.Start(typeof(IGameConfigManager), typeof(IGAEServiceSubsystem), typeof(IShutdownHook), typeof(IUserManager)));
				UserGame.RunUntil(() => Config.getValue("MinVersion", "0") == "1.2.0");
				UserGame.App("Application");
				StandIn.RunFrames(2);
				zFriendFlixUser user = UserGame.App("FriendFlixUser").GetComponent<zFriendFlixUser>();

				Assert.Equal(Host.Device.kBundleVersion, ZUserKeys.GetString("AppVersion", "no data"));
				Assert.True(ZUserKeys.HasKey("LatestInstallDate"));
				Assert.True(zApplication.isLowMemoryDevice);
				Assert.True(user.updateRequired);
			}
			finally
			{
				SystemInfo.systemMemorySize = 2048;
				typeof(zApplication).GetProperty("isLowMemoryDevice").SetValue(null, false);
			}
		}

		// Leaving the app schedules the notifications that are due later (a reward for coming back after the last
		// purchase); coming back after one fired credits its reward and cancels what was scheduled.
		[Fact]
		public void LocalNotificationsAreScheduledOnPauseAndTheirRewardCreditedOnResume()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IGAEServiceSubsystem), typeof(IShutdownHook), typeof(IGameConfigManager), typeof(IUserManager)));
			UserGame.App("FriendFlixUser");
			zCrazyKitchenCredits credits = UserGame.Instance<zCrazyKitchenCredits>();
			UserGame.RunUntil(() => credits.credits != null && UserGame.Get<IGameConfigManager>().ConfigLoaded);
			RecordingDevice.Install();
			ZUserKeys.SetBool("EnableNotifications", true);

			GameObject go = new GameObject("LocalNotification");
			go.SetActive(false);
			zLocalNotification notifications = go.AddComponent<zLocalNotification>();
			notifications.m_GeoTimeConstraint = new zLocalNotification.TimeContraint();
			notifications.m_Notifications = new List<zLocalNotification.Notification>
			{
				new zLocalNotification.Notification
				{
					m_ID = "ComeBack", m_Msg = "#ComeBack", m_TitleAndroid = "#Game_Title", m_TickerAndroid = "#ComeBack", m_Event = zLocalNotification.Notification.eEvent.LastIAP, m_Enabled = true,
					m_MinHoursLater = 1.5f / 3600f, m_ExcludedIDs = new List<string>(), m_OverrideRewards = new List<zLocalNotification.QualifiedRewardSet>(),
					m_ThrottleCap = new zLocalNotification.ThrottleCap(), m_NerfReward = new zLocalNotification.NerfedReward(),
					m_Rewards = new RewardSet(new List<RewardItem> { new RewardItem(zFriendFlixUser.GiftTypes.Coins, 25) }),
				},
			};
			go.SetActive(true);
			StandIn.RunFrames(2);
			int before = credits.credits.Count;

			DateTime lastPurchase = AppTime.Now;
			ZUserKeys.SetDate("IAPLastDate", lastPurchase, "o");
			StandIn.SetFocus(false);
			KeyValuePair<string, object[]> scheduled = RecordingDevice.Calls.Find(c => c.Key == "scheduleNotification");
			Assert.NotNull(scheduled.Value);
			Assert.InRange((long)scheduled.Value[0], 0, 2);
			Assert.StartsWith("ComeBack,", PlayerPrefs.GetString("PostedLocalNotifications"));

			while (AppTime.Now < lastPurchase.AddSeconds(1.5))
			{
				Thread.Sleep(50);
			}
			StandIn.SetFocus(true);
			zCrazyKitchenCredits.Credit credit = Assert.Single(credits.credits.GetRange(before, credits.credits.Count - before));
			Assert.Equal(25, credit.quantity);
			Assert.Contains(RecordingDevice.Calls, c => c.Key == "cancelNotification");
			Assert.Equal(string.Empty, PlayerPrefs.GetString("PostedLocalNotifications"));
		}
	}
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GameServer;
using leash.core.subsystems;
using leash.core.config;
using UnityEngine;

namespace Pets.Tests
{
	// One clean start for every suite: the game's statics and the stand-ins back to a new app on a new device, and one
	// game server stand-in that the game is pointed at for the whole run (the game keeps the server address it first
	// builds, so every suite must name the same server).
	internal static class TestEngine
	{
		private static GameServerStandIn s_Server;
		private static readonly string s_ServerFolder = Path.Combine(Path.GetTempPath(), "pets-tests", "server-" + Guid.NewGuid().ToString("N"));

		// The one game server stand-in of the test run.
		public static GameServerStandIn Server
		{
			get
			{
				if (s_Server == null)
				{
					s_Server = GameServerStandIn.Start(s_ServerFolder);
				}
				return s_Server;
			}
		}

		// Runs frames until the condition holds (the game answers the server in real time), for some seconds at most.
		public static void RunUntil(Func<bool> condition, int seconds = 20)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				Xunit.Assert.True(DateTime.UtcNow < end, "The condition did not come true; buttons: " + string.Join(", ", Host.Program.ActiveButtons().Select(b => Host.Program.PathOf(b.transform))));
				StandIn.RunFrames(1);
				System.Threading.Thread.Sleep(1);
			}
		}

		// What the host prints for a line.
		public static string Printed(string line)
		{
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try
			{
				Xunit.Assert.True(Host.Program.Play(line));
			}
			finally
			{
				Console.SetOut(console);
			}
			return printed.ToString();
		}

		// The lines the host prints for a line, trimmed.
		public static string[] PrintedLines(string line)
		{
			return Printed(line).Split('\n').Select(l => l.Trim()).ToArray();
		}

		// Stops the game and the engine and forgets what the last test left: subsystems, singletons, event listeners,
		// objects, prefabs, scenes, time, the session and a sign-in under way, work queued for the main thread, cached
		// saved values, and what the SDK stand-ins recorded. keepDevice keeps the Facebook log-in (the same player
		// starting the game again on their device); keepAccounts keeps the server's linked accounts (the same player's
		// new phone). Points the game at the shared server stand-in.
		public static void Fresh(bool keepDevice = false, bool keepAccounts = false)
		{
			if (keepDevice && ZUserKeys.HasInstance())
			{
				ZUserKeys.Save();	// the player's keys written, as the game does when the app quits (zFriendFlixUser)
			}
			if (s_CommandLine != null)
			{
				s_ArgsField.SetValue(null, s_CommandLine);
			}
			GameSystems.Instance.Shutdown();
			Singleton.DestroySingletons();
			ZEventSystem.Shutdown();
			ZProcessor.Shutdown();	// per-frame processes of the last test's objects (zCurrentUser.Update, timers)
			DebugMenu.Shutdown();
			StandIn.Reset();
			Authentication.Logout();
			ClearStatic(typeof(Authentication), "s_PendingCallbacks");	// the answer to an earlier test's sign-in
			ClearStatic(typeof(Samite), "s_MainThreadActions");		// earlier tests' network answers
			ClearStatic(typeof(CParseWrapper), "ms_oOperationQueue");	// an earlier test's sign-in left under way would hold every later one
			typeof(CParseWrapper).GetField("ms_oCurrentOperation", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(CParseWrapper).GetField("ms_bCompletedOperation", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			ClearStatic(typeof(ZUserKeys), "s_CachedDateTime");		// dates read from the forgotten PlayerPrefs
			typeof(InputTracker).GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);	// the tracker a map's teardown made again during the reset
			typeof(leash.core.config.ConfigAsset<leash.game.puzzle.MapZoneConfig>).GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);	// its zones' asset references remember a load an earlier map left under way
			typeof(DynamicDifficultySeeds).GetField("s_OfflineSeedTable", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);	// an earlier test's offline seed table would choose the puzzle's seed
			typeof(DynamicDifficultySeeds).GetField("s_FetchingDifficultySeeds", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			typeof(leash.core.wallet.common.CurrencyAwardService).GetField("s_TransactionStatus", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, leash.core.wallet.common.CurrencyAwardService.TransactionStatus.Completed);	// an award an earlier test left under way refuses every later one
			Array.Clear((int[])typeof(leash.core.logging.LogglyLogger).GetField("s_LogEventLevelCounts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));	// earlier tests' warnings count against a run's cap, past which Loggly drops them

			Input.StandInReset();
			Host.StartScene.StateListener = null;	// an earlier test's listener of the host's start
			Host.Device.SetOnline(true);	// the phone's network on, and every request through it from the first
			Host.Device.Language = "en";
			EtceteraAndroid.StandInReset();
			NimbleBridge_StandIn.Reset();
			Upsight.StandInReset();
			AudioController.StandInReset();
			GooglePlayGames.PlayGamesPlatform.StandInReset();
			if (!keepDevice)
			{
				// A new device: its own data folder, not logged in to Facebook; the server, which keeps one player per
				// device, knows no player of it, and forgets what earlier tests set and sent.
				Facebook.Unity.FB.StandInReset();
				SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
				StandIn.DataPath = Path.Combine(Path.GetTempPath(), "pets-tests", Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(StandIn.DataPath);
				if (!keepAccounts)
				{
					Server.Forget();
				}
			}
			StandIn.ResourcesPath = RepositoryResources();
			Samite.Initialize();	// the main thread's work pumped again, and the data path cached (again after a suite sets its own)
			PointGameAt(Server);
			SetStatic(typeof(Host.StartScene), "Server", Server);	// the host's start uses the same server
		}

		// The game's settings name the real servers; here they name the stand-in.
		public static void PointGameAt(GameServerStandIn server)
		{
			Host.StartScene.PointGameAt(server);
		}

		// The repository's Resources folder (this file is tests/TestEngine.cs).
		public static string RepositoryResources([CallerFilePath] string thisFile = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "Resources"));
		}

		// The process started with these arguments after its file (`dotnet run --project host -- FILE ARGS`), as the game
		// reads them (Environment.GetCommandLineArgs, in TestSetup); Fresh gives the test process its own back.
		public static void CommandLine(params string[] args)
		{
			string[] own = Environment.GetCommandLineArgs();
			s_CommandLine = s_CommandLine ?? own;
			s_ArgsField.SetValue(null, new[] { own[0] }.Concat(args).ToArray());
		}

		private static readonly FieldInfo s_ArgsField = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic);
		private static string[] s_CommandLine;

		private static void SetStatic(Type type, string property, object value)
		{
			type.GetProperty(property, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
		}

		private static void ClearStatic(Type type, string field)
		{
			FieldInfo info = type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			if (info == null)
			{
				throw new MissingFieldException(type.Name, field);
			}
			object value = info.GetValue(null);
			lock (value)
			{
				((IEnumerable)value).GetType().GetMethod("Clear").Invoke(value, null);
			}
		}
	}
}

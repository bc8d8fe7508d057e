using System;
using System.Collections.Generic;
using Facebook.Unity;
using leash.core.facebook;
using leash.core.subsystems;
using leash.game.facebook;
using leash.game.progress;
using leash.game.usermanager;
using Newtonsoft.Json.Linq;
using Pets.Tests.User;
using UnityEngine;

namespace Pets.Tests.Social
{
	// The social tests' base: after each test the game is stopped and logged out (SocialGame.Stop).
	public abstract class SocialTest : IDisposable
	{
		public void Dispose()
		{
			SocialGame.Stop();
		}
	}

	// The social subsystems as GameStartup registers them, with what they depend on, started through the user tests'
	// UserGame (GameStartup's own definitions, the start scene's MonoBehaviour subsystems, the game server stand-in).
	internal static class SocialGame
	{
		public const string FriendId = "200000000000002";

		// Starts afresh (a new device: no saved data, not logged in to Facebook), or starts the subsystems again keeping
		// the player's data and their Facebook log-in.
		public static void Start(bool keepFacebookLogIn = false)
		{
			Start(keepFacebookLogIn, null, new Type[0]);
		}

		// Starts afresh with more of the game's subsystems.
		public static void Start(params Type[] more)
		{
			Start(false, null, more);
		}

		// Starts afresh with more of the game's subsystems, on an app config changed by editConfig.
		public static void Start(Action<JObject> editConfig, params Type[] more)
		{
			Start(false, editConfig, more);
		}

		private static void Start(bool keepFacebookLogIn, Action<JObject> editConfig, Type[] more)
		{
			if (keepFacebookLogIn)
			{
				// The frames in which the game writes what it asked to save.
				StandIn.RunFrames(2);
			}
			UserGame.Reset(keepFacebookLogIn);
			if (!keepFacebookLogIn)
			{
				// A new device: the game's singletons (its keys, its server address) start empty.
				Singleton.DestroySingletons();
				FB.StandInReset();
				UserGame.Server.ForgetIdentities();
				SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
			}
			if (editConfig != null)
			{
				UserGame.EditAppConfig(editConfig);
			}
			// The device's side of the game's plug-in, as the host plays it.
			Host.Device.Install();
			List<Type> subsystems = new List<Type> { typeof(IFacebookManager), typeof(IAppRequestDataManager), typeof(IMessageCenterManager),
				typeof(IGiftManager), typeof(IFacebookDebug), typeof(FacebookAutomaticSignin), typeof(IPlayerLives), typeof(IUserManager) };
			subsystems.AddRange(more);
			bool started = UserGame.Start(subsystems.ToArray());
			if (!started)
			{
				throw new InvalidOperationException("The social subsystems did not start");
			}
		}

		// After each test: the subsystems stopped, the player logged out of Facebook and of the game server, as other
		// parts' tests expect to find them.
		public static void Stop()
		{
			GameSystems.Instance.Shutdown();
			FB.StandInReset();
			Authentication.Logout();
		}

		public static IFacebookManager Facebook
		{
			get { return GameSystems.Get<IFacebookManager>(); }
		}

		// The player logs in to Facebook (with one friend) and the game updates, as SyncManager does on log-in.
		public static void LogInWithFriend()
		{
			FB.StandInFriends.Add(new FB.StandInFriend { Id = FriendId, FirstName = "Fern", LastName = "Friend" });
			LogInResult? login = null;
			Facebook.LogIn(r => login = r);
			RunUntil(() => login.HasValue);
			Update();
		}

		public static void Update()
		{
			UpdateResult? update = null;
			Facebook.Update(r => update = r);
			RunUntil(() => update.HasValue);
		}

		public static void RunUntil(Func<bool> condition)
		{
			UserGame.RunUntil(condition);
		}
	}
}

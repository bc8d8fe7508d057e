using System.IO;
using leash.core.network;
using leash.game.progress;
using leash.game.usermanager;
using Xunit;

namespace Pets.Tests.User
{
	public class UserProfileTests
	{
		private static string StateFile
		{
			get { return Path.Combine(Samite.PersistentDataPath, "playerstatedto.dat"); }
		}

		[Fact]
		public void UserManagerLoadsTheProfileSavesItLocallyAndToTheServerAndRaisesUserLoaded()
		{
			UserGame.Reset();
			bool userLoaded = false;
			ZEventSystem.EventDelegate<UserLoaded> onLoaded = e => userLoaded = true;
			ZEventSystem.AddListener(onLoaded);
			try
			{
				Assert.True(UserGame.Start(typeof(IUserManager), typeof(IGAEServiceSubsystem), typeof(IPlayerLives)));
				UserGame.RunUntil(() => userLoaded);
			}
			finally
			{
				ZEventSystem.RemoveListener(onLoaded);
			}

			// A new player starts with the defaults the code gives: full lives, no progress.
			ICurrentUser user = zCurrentUser.instance;
			Assert.Equal(zFriendFlixUser.MaxLives, UserGame.Get<IPlayerLives>().lives);
			Assert.Equal(0, user.GetPlayerStateDTO().LastCompletedLevelIndex);

			user.InitOnStart();
			user.setInt("NumPuzzleRoundsPlayed", 7, UserDataStore.LocalAndServer);
			user.save(UserDataStore.LocalAndServer, "test");
			UserGame.RunUntil(() => File.Exists(StateFile)
				&& UserGame.Server.RequestsTo("/rest/user/").Exists(r => r.Method == "POST" && r.Path.EndsWith("/gamestate")));

			// The next start reads the saved profile back.
			UserGame.Reset(true);
			Assert.True(UserGame.Start(typeof(IUserManager)));
			Assert.Equal(7, zCurrentUser.instance.getInt("NumPuzzleRoundsPlayed", 0, UserDataStore.Local));
		}

		[Fact]
		public void UnreadableSavedProfileStartsTheDefaultProfile()
		{
			UserGame.Reset();
			File.WriteAllBytes(StateFile, new byte[] { 0xff, 0x13, 0x00, 0x42 });

			Assert.True(UserGame.Start(typeof(IUserManager), typeof(IPlayerLives)));

			Assert.NotNull(zCurrentUser.instance.GetPlayerStateDTO());
			Assert.Equal(zFriendFlixUser.MaxLives, UserGame.Get<IPlayerLives>().lives);
		}
	}
}

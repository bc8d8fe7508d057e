using GooglePlayGames;
using leash.core.shutdown;
using leash.game.achievements;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	public class AchievementTests
	{
		// The achievement subsystem and tracker as the app starts them, with the player signed in to Google Play Games.
		private static AchievementTracker StartSignedIn()
		{
			UserGame.Reset();
			PlayGamesPlatform.StandInReset();
			PlayGamesPlatform.StandInSignInSucceeds = true;
			Assert.True(UserGame.Start(typeof(IAchievementManager), typeof(IShutdownHook), typeof(leash.game.usermanager.IUserManager)));
			GameMetaPlatform platform = UserGame.StartAchievements();
			bool? signedIn = null;
			PlayGamesPlatform.Instance.Authenticate(ok => signedIn = ok, false);
			UserGame.RunUntil(() => signedIn.HasValue);
			Assert.True(platform.IsAuthenticated());
			return AchievementTracker.Instance;
		}

		[Fact]
		public void AchievementProgressIsReportedToGooglePlayGames()
		{
			AchievementTracker tracker = StartSignedIn();

			tracker.UpdateAchievementProgress(AchievementInfo.AchievementType.SendLives, 1);
			tracker.SetAchievementProgress(AchievementInfo.AchievementType.Collect100Stars, 40);

			Assert.Contains(PlayGamesPlatform.StandInAchievementReports, r => r.AchievementId == "ach_send_lives" && r.Increment && r.Steps == 1 && r.Accepted);
			Assert.Contains(PlayGamesPlatform.StandInAchievementReports, r => r.AchievementId == "ach_stars_100" && r.Progress == 40 && r.Accepted);
		}

		[Fact]
		public void ACompletedAchievementIsReportedOnceAndItsProgressIsKept()
		{
			AchievementTracker tracker = StartSignedIn();

			tracker.SetAchievementProgress(AchievementInfo.AchievementType.DefeatSnowball, 1);
			tracker.SetAchievementProgress(AchievementInfo.AchievementType.DefeatSnowball, 1);
			tracker.AchievementInfo.SaveLocalAchievementProgress();

			Assert.Single(PlayGamesPlatform.StandInAchievementReports, r => r.AchievementId == "ach_snowball");
			Assert.False(tracker.AchievementInfo.ShouldUpdateAchievement(AchievementInfo.AchievementType.DefeatSnowball));

			// The next start reads the kept progress back.
			tracker.AchievementInfo.Initialize();
			Assert.Equal(1u, tracker.AchievementInfo.GetAchievementProgressEntry(AchievementInfo.AchievementType.DefeatSnowball).Progress);
		}
	}
}

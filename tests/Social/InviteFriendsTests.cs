using Facebook.Unity;
using leash.game.facebook;
using Xunit;

namespace Pets.Tests.Social
{
	public class InviteFriendsTests : SocialTest
	{
		[Fact]
		public void InvitingFriendsSendsAnInviteRequestToPlayersWithoutTheGame()
		{
			SocialGame.Start();
			SocialGame.LogInWithFriend();
			FB.StandInPickRecipients.Add("400000000000004");

			FacebookUtil.AppInviteFlow("Leaderboard");
			SocialGame.RunUntil(() => FB.StandInSentRequests.Count == 1 && FB.StandInSentRequests[0].Id != null);

			FB.StandInAppRequest invite = FB.StandInSentRequests[0];
			Assert.Equal(new object[] { "app_non_users" }, invite.Filters);
			Assert.Equal(new[] { "400000000000004" }, invite.To);
			Assert.Equal(string.Empty, invite.Data);
		}
	}
}

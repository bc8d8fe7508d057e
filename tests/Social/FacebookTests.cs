using System.Collections.Generic;
using Facebook.Unity;
using leash.core.facebook;
using leash.game.facebook;
using Xunit;
using FacebookUser = leash.core.facebook.User;

namespace Pets.Tests.Social
{
	public class FacebookTests : SocialTest
	{
		[Fact]
		public void FacebookManagerLogsInGetsFriendsAndPicturesSendsAndDeletesAppRequests()
		{
			SocialGame.Start();
			IFacebookManager facebook = SocialGame.Facebook;
			List<bool> changes = new List<bool>();
			facebook.LoggedInStatusChanged += loggedIn => changes.Add(loggedIn);
			Assert.False(facebook.IsLoggedIn);

			FB.StandInReceiveRequest(SocialGame.FriendId, "A life for you", "{\"life\":1,\"isrequest\":false}");
			SocialGame.LogInWithFriend();
			FacebookUser friend = facebook.GetFriendById(SocialGame.FriendId);
			IProfilePicture picture = facebook.GetProfilePicture(friend);
			SendAppRequestResult? sent = null;
			facebook.SendAppRequest(friend.Id, new GiftReceivedAppRequestData(zFriendFlixUser.GiftTypes.life, 1), "Send a life", r => sent = r);
			SocialGame.RunUntil(() => sent.HasValue && picture.Texture != null);

			Assert.True(facebook.IsLoggedIn);
			Assert.Equal(FB.StandInUserId, facebook.LoggedInUser.Id);
			Assert.Equal("Fern Friend", friend.FullName);
			Assert.Equal(Status.Success, sent.Value.Status);
			Assert.Equal(new[] { friend.Id }, FB.StandInSentRequests[0].To);

			List<AppRequest<GiftAppRequestData>> received = new List<AppRequest<GiftAppRequestData>>();
			facebook.GetAppRequests(received);
			Assert.Single(received);
			Assert.Same(friend, received[0].Info.From);
			bool? deleted = null;
			facebook.DeleteAppRequest(received[0], ok => deleted = ok);
			SocialGame.RunUntil(() => deleted.HasValue);
			Assert.True(deleted.Value);
			Assert.True(FB.StandInReceivedRequests[0].Deleted);

			facebook.LogOut();
			Assert.False(facebook.IsLoggedIn);
			Assert.Equal(0, facebook.GetFriendCount());
			Assert.Equal(new[] { true, false }, changes);
		}

		[Fact]
		public void AppRequestsFromPlayersWhoAreNotFriendsAreDeletedOnUpdate()
		{
			SocialGame.Start();
			FB.StandInReceiveRequest("300000000000003", "A life for you", "{\"life\":1,\"isrequest\":false}");

			SocialGame.LogInWithFriend();
			SocialGame.RunUntil(() => FB.StandInReceivedRequests[0].Deleted);

			List<string> requests = new List<string>();
			SocialGame.Facebook.GetAppRequests<IAppRequestData>(requests);
			Assert.Empty(requests);
		}

		[Fact]
		public void ARequestDialogThePlayerClosesIsCanceledAndOneWithoutFacebookFails()
		{
			SocialGame.Start();
			SocialGame.LogInWithFriend();
			SendAppRequestResult? closed = null;
			SocialGame.Facebook.SendAppRequest(new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.life, 1), "Ask", SendAppRequestFilter.None, r => closed = r);
			SocialGame.RunUntil(() => closed.HasValue);
			Assert.Equal(Status.Canceled, closed.Value.Status);
			Assert.Equal(0, closed.Value.GetQuantitySent());

			FB.ResetStaticVariables();
			SendAppRequestResult? failed = null;
			SocialGame.Facebook.SendAppRequest(SocialGame.FriendId, new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.life, 1), "Ask", r => failed = r);
			SocialGame.RunUntil(() => failed.HasValue);
			Assert.Equal(Status.Fail, failed.Value.Status);
		}

		[Fact]
		public void APlayerLoggedInBeforeStartIsLoggedInAutomaticallyAndResumingActivatesTheApp()
		{
			SocialGame.Start();
			SocialGame.LogInWithFriend();
			SocialGame.Start(keepFacebookLogIn: true);
			int activations = FB.StandInActivateAppCount;

			ZEventSystem.Raise(new ApplicationPauseEvent(true));
			ZEventSystem.Raise(new ApplicationPauseEvent(false));

			Assert.True(SocialGame.Facebook.IsLoggedIn);
			Assert.True(SocialGame.Facebook.LoggedInAutomatically);
			Assert.Equal(activations + 1, FB.StandInActivateAppCount);
		}
	}
}

using System.Collections.Generic;
using Facebook.Unity;
using leash.core.facebook;
using leash.game.facebook;
using Xunit;

namespace Pets.Tests.Social
{
	public class AppRequestDataTests : SocialTest
	{
		[Fact]
		public void AGiftTheGameSendsCarriesItsDataAndComesBackAsTheSameGift()
		{
			SocialGame.Start();
			SocialGame.LogInWithFriend();
			SendAppRequestResult? sent = null;
			SocialGame.Facebook.SendAppRequest(SocialGame.FriendId, new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.life, 2), "Ask", r => sent = r);
			SocialGame.RunUntil(() => sent.HasValue);
			string data = FB.StandInSentRequests[0].Data;
			Assert.Equal("{\"life\":2,\"isrequest\":true}", data);

			FB.StandInReceiveRequest(SocialGame.FriendId, "Ask", data);
			SocialGame.Update();

			List<AppRequest<GiftAppRequestData>> requests = new List<AppRequest<GiftAppRequestData>>();
			SocialGame.Facebook.GetAppRequests(requests);
			AppRequest<GiftAppRequestData> request = requests.Find(r => r.Info.From != null && r.Info.From.Id == SocialGame.FriendId);
			Assert.IsType<GiftRequestedAppRequestData>(request.Data);
			Assert.Equal(zFriendFlixUser.GiftTypes.life, request.Data.GiftType);
			Assert.Equal(2, request.Data.Quantity);
		}

		[Fact]
		public void RequestDataDecodesEmptyAsAnInviteAndRejectsWhatItCannotRead()
		{
			AppRequestDataManager codec = new AppRequestDataManager();
			IAppRequestData decoded;

			Assert.True(codec.Deserialize(string.Empty, out decoded).Success);
			Assert.IsType<InviteAppRequestData>(decoded);
			Assert.True(codec.Deserialize("{\"life\":1,\"isrequest\":false}", out decoded).Success);
			Assert.IsType<GiftReceivedAppRequestData>(decoded);
			Assert.False(codec.Deserialize("not json", out decoded).Success);
			Assert.False(codec.Deserialize("{\"coins\":5}", out decoded).Success);
			Assert.Equal(string.Empty, codec.MakeDataString(new InviteAppRequestData()));
		}
	}
}

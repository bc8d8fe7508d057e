using System.Collections.Generic;
using Facebook.Unity;
using leash.core.facebook;
using leash.game.facebook;
using leash.game.progress;
using leash.core.subsystems;
using Xunit;

namespace Pets.Tests.Social
{
	public class MessageCenterTests : SocialTest
	{
		private const string kGiftData = "{\"life\":1,\"isrequest\":false}";

		private static IMessageCenterManager MessageCenter
		{
			get { return GameSystems.Get<IMessageCenterManager>(); }
		}

		private static AppRequest<GiftAppRequestData> FirstGift()
		{
			List<AppRequest<GiftAppRequestData>> gifts = new List<AppRequest<GiftAppRequestData>>();
			SocialGame.Facebook.GetAppRequests(gifts);
			return gifts.Find(g => g.Info.From.Id == SocialGame.FriendId);
		}

		[Fact]
		public void MessageCenterCountsUnreadGiftRequestsUntilThePlayerReadsThem()
		{
			SocialGame.Start();
			List<int> counts = new List<int>();
			MessageCenter.UnreadRequestsChanged += count => counts.Add(count);
			FB.StandInReceiveRequest(SocialGame.FriendId, "A life for you", kGiftData);
			FB.StandInReceiveRequest(SocialGame.FriendId, "Send me a life", "{\"life\":1,\"isrequest\":true}");

			SocialGame.LogInWithFriend();
			Assert.Equal(2, MessageCenter.UnreadAppRequestCount);

			MessageCenter.MarkAllRequestsAsRead();
			Assert.Equal(0, MessageCenter.UnreadAppRequestCount);
			Assert.Equal(new[] { 2, 0 }, counts);

			SocialGame.Start(keepFacebookLogIn: true);
			SocialGame.Update();
			Assert.Equal(0, MessageCenter.UnreadAppRequestCount);
		}

		[Fact]
		public void ACollectedGiftGivesItsLifeOnceAndIsNoLongerUnread()
		{
			SocialGame.Start();
			IPlayerLives lives = GameSystems.Get<IPlayerLives>();
			lives.LostLife();
			lives.LostLife();
			int before = lives.lives;
			FB.StandInReceiveRequest(SocialGame.FriendId, "A life for you", kGiftData);
			SocialGame.LogInWithFriend();
			AppRequest<GiftAppRequestData> gift = FirstGift();

			MessageCenter.AddPendingGiftForRequest(gift);
			MessageCenter.AddPendingGiftForRequest(gift);

			Assert.Equal(before + 1, lives.lives);
			Assert.Equal(0, MessageCenter.UnreadAppRequestCount);
		}

		[Fact]
		public void MessageCenterHasNothingUnreadWhileLoggedOut()
		{
			SocialGame.Start();
			FB.StandInReceiveRequest(SocialGame.FriendId, "A life for you", kGiftData);
			SocialGame.LogInWithFriend();
			Assert.Equal(1, MessageCenter.UnreadAppRequestCount);

			SocialGame.Facebook.LogOut();

			Assert.Equal(0, MessageCenter.UnreadAppRequestCount);
		}
	}
}

using System;
using System.Collections.Generic;
using Facebook.Unity;
using leash.core.facebook;
using leash.game.facebook;
using leash.game.progress;
using UnityEngine;
using leash.core.subsystems;
using Xunit;

namespace Pets.Tests.Social
{
	public class GiftingTests : SocialTest
	{
		private static IGiftManager Gifts
		{
			get { return GameSystems.Get<IGiftManager>(); }
		}

		// The message center dialog with its gift row template, opened as the game opens it (activated).
		private static UIReceiveAppRequests OpenMessageCenter()
		{
			GameObject row = new GameObject("FriendGift");
			row.SetActive(false);
			row.AddComponent<UIFriendGift>();
			GameObject dialog = new GameObject("UIReceiveAppRequests");
			dialog.SetActive(false);
			UIReceiveAppRequests center = dialog.AddComponent<UIReceiveAppRequests>();
			center.friendGiftPrefab = row;
			center.grid = new GameObject("Grid");
			dialog.SetActive(true);
			return center;
		}

		private static UIFriendGift Row(UIReceiveAppRequests center, bool isRequest)
		{
			foreach (UIFriendGift view in center.grid.GetComponentsInChildren<UIFriendGift>(true))
			{
				if (view.AppRequest.Data.IsRequest == isRequest)
				{
					return view;
				}
			}
			return null;
		}

		[Fact]
		public void AnsweringAFriendsAskStartsTheCooldownAndCollectingTheirGiftGivesALife()
		{
			SocialGame.Start();
			IPlayerLives lives = GameSystems.Get<IPlayerLives>();
			lives.LostLife();
			int before = lives.lives;
			FB.StandInReceiveRequest(SocialGame.FriendId, "Send me a life", "{\"life\":1,\"isrequest\":true}");
			FB.StandInReceiveRequest(SocialGame.FriendId, "A life for you", "{\"life\":1,\"isrequest\":false}");
			SocialGame.LogInWithFriend();
			UIReceiveAppRequests center = OpenMessageCenter();

			UIFriendGift ask = Row(center, true);
			ask.FulfillButtonClicked();
			SocialGame.RunUntil(() => ask.IsFulfilled);
			UIFriendGift gift = Row(center, false);
			gift.FulfillButtonClicked();
			SocialGame.RunUntil(() => gift.IsFulfilled);

			Assert.False(Gifts.CanSendLivesToFriend(SocialGame.FriendId));
			Assert.InRange(Gifts.GetTimeUntilFriendCanBeGifted(SocialGame.FriendId).TotalHours, 23.9, 24.0);
			Assert.Single(FB.StandInSentRequests);
			Assert.Equal("{\"life\":1,\"isrequest\":false}", FB.StandInSentRequests[0].Data);
			Assert.Equal(before + 1, lives.lives);
			Assert.True(FB.StandInReceivedRequests.TrueForAll(r => r.Deleted));
		}

		// A friend's avatar on the map opens their profile (UIMapFriendProfileButton, the map's friend profile popup):
		// its send-gift button shows gifting on; pressed, it sends the friend a life, and shows the cooldown.
		[Fact]
		public void TheFriendProfilesGiftButtonSendsALifeAndShowsTheCooldown()
		{
			SocialGame.Start(typeof(leash.game.ui.IUIGlobal), typeof(leash.core.shutdown.IShutdownHook));
			Pets.Tests.User.UserGame.StartAchievements();
			SocialGame.LogInWithFriend();
			StandIn.RegisterPrefab("UI/TestSendGiftButton", go =>
			{
				UISendGiftButton send = go.AddComponent<UISendGiftButton>();
				send.m_giftingEnabled = Child(go, "Enabled");
				send.m_giftingDisabled = Child(go, "Disabled");
			});
			StandIn.RegisterPrefab("UI/TestMapFriendProfile", go =>
			{
				UIMapFriendProfile profile = go.AddComponent<UIMapFriendProfile>();
				profile.m_sendGiftButtonPrefab = Resources.Load<GameObject>("UI/TestSendGiftButton");
				profile.m_sendGiftButtonRectTransform = Child(go, "GiftAnchor").AddComponent<RectTransform>();
			});
			UIManager map = new GameObject("Map").AddComponent<UIManager>();
			map.m_mapFriendProfilePrefab = Resources.Load<GameObject>("UI/TestMapFriendProfile");
			List<leash.core.facebook.User> friends = new List<leash.core.facebook.User>();
			SocialGame.Facebook.GetFriends(friends);
			UIMapFriendProfileButton avatar = new GameObject("FriendAvatar").AddComponent<UIMapFriendProfileButton>();
			avatar.Setup(friends[0]);

			avatar.OnClicked();
			UISendGiftButton shown = UnityEngine.Object.FindObjectOfType<UISendGiftButton>();
			Assert.True(shown.m_giftingEnabled.activeSelf);
			shown.GiftPressed();
			SocialGame.RunUntil(() => FB.StandInSentRequests.Count == 1 && FB.StandInSentRequests[0].Id != null);
			StandIn.RunFrames(2);

			Assert.Equal(new[] { SocialGame.FriendId }, FB.StandInSentRequests[0].To);
			Assert.Equal("{\"life\":1,\"isrequest\":false}", FB.StandInSentRequests[0].Data);
			Assert.False(Gifts.CanSendLivesToFriend(SocialGame.FriendId));
			Assert.False(shown.m_giftingEnabled.activeSelf);
			Assert.True(shown.m_giftingDisabled.activeSelf);
		}

		[Fact]
		public void TheGiftingCooldownIsKeptInThePlayersDataAndEndsAfterItsHours()
		{
			SocialGame.Start();
			Assert.True(Gifts.CanSendLivesToFriend(SocialGame.FriendId));
			Assert.Equal(TimeSpan.Zero, Gifts.GetTimeUntilFriendCanBeGifted(SocialGame.FriendId));

			Gifts.SetLivesSentToFriend(SocialGame.FriendId);
			SocialGame.Start(keepFacebookLogIn: true);
			Assert.False(Gifts.CanSendLivesToFriend(SocialGame.FriendId));

			string dayAgo = DateTime.UtcNow.AddHours(-25).ToString("yyyy-MM-ddTHH:mm:ssK");
			zCurrentUser.instance.setString("ChallengeGiftedFriendsList", "{\"" + SocialGame.FriendId + "\":\"" + dayAgo + "\"}", UserDataStore.LocalAndServer);
			SocialGame.Start(keepFacebookLogIn: true);
			Assert.True(Gifts.CanSendLivesToFriend(SocialGame.FriendId));
		}

		private static GameObject Child(GameObject parent, string sName)
		{
			GameObject child = new GameObject(sName);
			child.transform.SetParent(parent.transform, false);
			return child;
		}
	}
}

using System;
using System.Collections.Generic;
using GameServer;
using leash.core.network;
using leash.core.subsystems;
using leash.core.swrve;
using leash.game;
using leash.game.progress;
using leash.game.ui;
using Pets.Tests.User;
using leash.core.socialservices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.Social
{
	public class LinkSocialAccountTests : SocialTest
	{
		// The game server stand-in, the player signed in to it, and logged in to Facebook.
		private static GameServerStandIn SignedInWithFacebook(out FacebookService facebook, params Type[] more)
		{
			SocialGame.Start(more);
			Authentication.Logout();
			GameServerStandIn server = UserGame.Server;
			bool? signedIn = null;
			Authentication.LoginUser(ok => signedIn = ok, false);
			SocialGame.RunUntil(() => signedIn.HasValue);
			facebook = zCurrentUser.s_FacebookService;
			return server;
		}

		[Fact]
		public void LinkingAFacebookAccountTakenByAnotherPlayerSwitchesToThatPlayer()
		{
			// Linking reads the player's progress when the server answers that another player has the account.
			FacebookService facebook;
			GameServerStandIn server = SignedInWithFacebook(out facebook, typeof(IPlayerProgress), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem));
			server.LinkIdentity("5000", "facebook", Facebook.Unity.FB.StandInUserId);
			List<LinkSocialAccountResult> linked = new List<LinkSocialAccountResult>();
			ZEventSystem.EventDelegate<FacebookLinkedEvent> onLinked = e => linked.Add(e.LinkResult);
			ZEventSystem.AddListener(onLinked);

			SocialGame.LogInWithFriend();
			SocialGame.RunUntil(() => linked.Count > 0);
			ZEventSystem.RemoveListener(onLinked);

			Assert.True(linked[0].ExistingLink);
			Assert.Equal("5000", Authentication.Session.UserID);
			Assert.Equal("5000", server.LinkedUserOf("facebook", Facebook.Unity.FB.StandInUserId));
			Assert.True(Authentication.IsAccountLinked(facebook));
		}

		// The sign-in incentive's slide-out (UIFacebookIncentivizedSlideout, in the friends' leaderboard of a player who is
		// not logged in): Login logs in to Facebook; the first link of the account shows the sign-in incentive
		// (UIFacebookIncentivizedPopup), which gives the one-time reward (OneTimeRewardController): its coins through the
		// game server, once; Collect closes it.
		[Fact]
		public void TheSlideoutsLoginLinksTheAccountAndItsIncentiveGivesTheSignInRewardOnce()
		{
			FacebookService facebook;
			GameServerStandIn server = SignedInWithFacebook(out facebook, typeof(IUIGlobal), typeof(ICoroutineManager), typeof(IGameManager),
				typeof(leash.core.iap.IIAPManager), UserGame.GameType("leash.core.time.ITimerManager"));
			zCurrentUser.instance.setInt("COPPAAge", 30, UserDataStore.LocalAndServer);	// a player of age
			UserGame.App("FriendFlixUser");	// the app's friend-facing user, who takes the coins

			GameObject slideout = new GameObject("FacebookIncentivizedSlideout");
			slideout.SetActive(false);	// as built from its prefab: its Login button wired when it wakes
			slideout.AddComponent<Button>();
			Host.PersistentCall.Wire(slideout, slideout.AddComponent<UIFacebookIncentivizedSlideout>(), "LoginToFacebook");
			slideout.SetActive(true);

			long before = server.WalletBalance(Authentication.Session.UserID);
			Assert.True(Host.Program.Play("press FacebookIncentivizedSlideout"));
			SocialGame.RunUntil(() => SocialGame.Facebook.IsLoggedIn);
			SocialGame.Update();	// as SyncManager does on log-in
			SocialGame.RunUntil(() => zCurrentUser.instance.FacebookLoginRewardController.HasCollected);
			StandIn.RunFrames(1);
			UIFacebookIncentivizedPopup popup = UnityEngine.Object.FindObjectOfType<UIFacebookIncentivizedPopup>();
			Assert.Equal(before + 50, server.WalletBalance(Authentication.Session.UserID));
			Assert.True(Host.Program.Play("press " + Host.Program.PathOf(popup.transform.Find("Collect"))));
			SocialGame.RunUntil(() => popup == null);

			bool? again = null;
			GameSystems.Get<ICoroutineManager>().StartCoroutine(zCurrentUser.instance.FacebookLoginRewardController.TryGiveReward(r => again = r.Success));
			SocialGame.RunUntil(() => again.HasValue);
			Assert.False(again.Value);
			Assert.Equal(before + 50, server.WalletBalance(Authentication.Session.UserID));
		}

		[Fact]
		public void KeepingTheLocalAccountMovesTheSocialAccountToThePlayer()
		{
			FacebookService facebook;
			GameServerStandIn server = SignedInWithFacebook(out facebook);
			server.LinkIdentity("5001", "facebook", Facebook.Unity.FB.StandInUserId);
			SocialGame.LogInWithFriend();
			string me = Authentication.Session.UserID;

			LinkSocialAccountResult? result = null;
			ReLinkSocialAccount.RelinkAccount(facebook, "5001", true, (ref LinkSocialAccountResult r) => result = r);
			SocialGame.RunUntil(() => result.HasValue);

			Assert.True(result.Value.Success);
			Assert.Equal(me, Authentication.Session.UserID);
			Assert.Equal(me, server.LinkedUserOf("facebook", Facebook.Unity.FB.StandInUserId));
			Assert.True(Authentication.IsAccountLinked(facebook));
		}

		[Fact]
		public void RelinkingFailsWithoutASessionOrWhenTheServerRefuses()
		{
			FacebookService facebook;
			GameServerStandIn server = SignedInWithFacebook(out facebook);
			SocialGame.LogInWithFriend();
			server.Fail("/rest/user/", 500);
			LinkSocialAccountResult? refused = null;
			ReLinkSocialAccount.RelinkAccount(facebook, "5002", false, (ref LinkSocialAccountResult r) => refused = r);
			SocialGame.RunUntil(() => refused.HasValue);
			server.Fail("/rest/user/", 0);

			Authentication.Logout();
			LinkSocialAccountResult? noSession = null;
			ReLinkSocialAccount.RelinkAccount(facebook, "5002", true, (ref LinkSocialAccountResult r) => noSession = r);

			Assert.False(refused.Value.Success);
			Assert.False(noSession.Value.Success);
		}
	}
}

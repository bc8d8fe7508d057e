using System;
using System.Collections.Generic;
using GameServer;
using leash.core.network;
using leash.core.swrve;
using leash.game.progress;
using Pets.Tests.User;
using leash.core.socialservices;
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

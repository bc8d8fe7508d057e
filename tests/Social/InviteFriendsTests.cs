using System.Collections.Generic;
using System.Reflection;
using Facebook.Unity;
using leash.core.localization.ui;
using leash.game.facebook;
using leash.game.ui;
using Pets.Tests.UI;
using Pets.Tests.User;
using UnityEngine;
using UnityEngine.UI;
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

		// The map's "ask friends for life" opens the ask-for-lives dialog (UIInviteFriends on the AskForLives popup): it
		// lists the friends who can be asked, each selected, and Send asks them all for a life; the sent request closes it.
		[Fact]
		public void AskingFriendsForLivesListsTheFriendsAndSendsThemALifeRequest()
		{
			SocialGame.Start(typeof(IUIGlobal));
			SocialGame.LogInWithFriend();
			UserGame.App("AdManager");
			StandIn.RegisterPrefab("UI/TestFriendRow", go => UIRig.Set(go.AddComponent<UIInviteFriendItem>(), "m_Checkmark", Child(go, "Checkmark")));
			StandIn.RegisterPrefab("UI/TestAskForLives", go =>
			{
				UIInviteFriends dialog = go.AddComponent<UIInviteFriends>();
				dialog.m_DialogType = UIDialogType.AskForLives;
				dialog.m_AnimatedButtons = new Animator[0];
				dialog.m_PostAnimActivate = new GameObject[0];
				dialog.friendGiftPrefab = Resources.Load<GameObject>("UI/TestFriendRow");
				dialog.grid = Child(go, "Grid");
				dialog.selectAllCheckmark = Child(go, "SelectAll").AddComponent<Image>();
				dialog.title = Child(go, "Title").AddComponent<TMPro_LocalizedLabel>();
			});
			// The dialog's entry of UIGlobal's table of popups (the host's table has none).
			Dictionary<UIDialogType, string> popups = (Dictionary<UIDialogType, string>)typeof(UIPopupManager)
				.GetField("m_PopupReferences", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UIPopupManager.Instance);
			popups[UIDialogType.AskForLives] = "Assets/Resources/UI/TestAskForLives.prefab";
			new GameObject("Map").AddComponent<UIManager>();

			ZEventSystem.Raise(new UIMessageEvent("ask friends for life"));
			StandIn.RunFrames(2);
			UIInviteFriends dialog = Object.FindObjectOfType<UIInviteFriends>();
			UIInviteFriendItem friend = Assert.Single(dialog.grid.GetComponentsInChildren<UIInviteFriendItem>());
			Assert.Equal(SocialGame.FriendId, friend.Friend.Id);
			Assert.True(friend.IsSelected);

			dialog.SendAllInvites();
			SocialGame.RunUntil(() => FB.StandInSentRequests.Count == 1 && FB.StandInSentRequests[0].Id != null);
			StandIn.RunFrames(30);

			FB.StandInAppRequest request = FB.StandInSentRequests[0];
			Assert.Equal(new[] { SocialGame.FriendId }, request.To);
			Assert.Equal("{\"life\":1,\"isrequest\":true}", request.Data);
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.AskForLives));
		}

		private static GameObject Child(GameObject parent, string sName)
		{
			GameObject child = new GameObject(sName);
			child.transform.SetParent(parent.transform, false);
			return child;
		}
	}
}

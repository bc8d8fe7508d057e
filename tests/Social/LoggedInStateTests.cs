using System.Reflection;
using Facebook.Unity;
using leash.core.localization.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.Social
{
	public class LoggedInStateTests : SocialTest
	{
		[Fact]
		public void TheSettingsFacebookButtonLogsInAndOutAndSaysWhichItWillDo()
		{
			SocialGame.Start();
			FacebookConnectToggle toggle = new GameObject("FacebookToggle").AddComponent<FacebookConnectToggle>();
			GameObject buttonObject = new GameObject("NetworkToggleButton");
			NetworkToggleButton button = buttonObject.AddComponent<NetworkToggleButton>();
			button.m_Label = buttonObject.AddComponent<TMPro_LocalizedLabel>();
			button.m_Image = buttonObject.AddComponent<Image>();
			button.m_ConnectString = "#Connect";
			button.m_DisconnectString = "#Disconnect";
			NetworkToggleButonsBuilder.NetworkButtonInfo info = new NetworkToggleButonsBuilder.NetworkButtonInfo();
			info.m_ToggleOnClick = toggle;
			button.Setup(info);
			Assert.Equal("#Connect", button.m_Label.LocalizedString.Key);

			button.ButtonClicked();
			SocialGame.RunUntil(() => toggle.IsConnected());
			Assert.Equal("#Disconnect", button.m_Label.LocalizedString.Key);

			button.ButtonClicked();
			Assert.False(toggle.IsConnected());
			Assert.False(FB.IsLoggedIn);
			Assert.Equal("#Connect", button.m_Label.LocalizedString.Key);
		}

		// zSocial, on the app's start-up prefab (Application): the rate prompt's "Fun game!" opens the store's review page
		// through it.
		[Fact]
		public void TheRatePromptOpensTheStoresReviewPageThroughZSocial()
		{
			Pets.Tests.User.UserGame.StartOnTheMap();
			PleaseRate rate = leash.game.ui.UIPopupManager.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.PleaseRateDialog).GetComponent<PleaseRate>();
			int shown = EtceteraAndroid.StandInDialogs.Count;

			rate.PleaseRateSure();

			Assert.Equal("review", Assert.Single(EtceteraAndroid.StandInDialogs.GetRange(shown, EtceteraAndroid.StandInDialogs.Count - shown)).Kind);
			Assert.True(zCurrentUser.instance.getBool("HasReviewedApp", false, UserDataStore.LocalAndServer));
		}

		// UIDoober: a reward given on the map (as Max's scratch reward is given) flies its doober to its meter's target on
		// the map HUD (MapHud.GetDooberTarget), and the doober is gone once it has arrived.
		[Fact]
		public void ARewardsDooberFliesToItsMeterOnTheMapHudAndIsGoneWhenItArrives()
		{
			Pets.Tests.User.UserGame.StartOnTheMap();
			AnimateToTargetCompleteEvent arrived = null;
			ZEventSystem.EventDelegate<AnimateToTargetCompleteEvent> onArrived = e => arrived = e;
			ZEventSystem.AddListener(onArrived);

			zFriendFlixUser.GiveRewards(new[] { "MapRewardLife1" }, "Scratch Max Reward", false);
			Pets.Tests.User.UserGame.RunUntil(() => arrived != null);
			ZEventSystem.RemoveListener(onArrived);

			Assert.Same(MapHud.Get.m_HeartDooberTarget, arrived.tEnd);
			Assert.NotNull(arrived.prop.GetComponent<UIDoober>());
			Pets.Tests.User.UserGame.RunUntil(() => arrived.prop == null);
		}

		[Fact]
		public void AFriendsIconShowsTheDefaultUntilTheirPictureArrives()
		{
			SocialGame.Start();
			SocialGame.LogInWithFriend();
			GameObject iconObject = new GameObject("FacebookIcon");
			Image image = iconObject.AddComponent<Image>();
			UIFacebookIcon icon = iconObject.AddComponent<UIFacebookIcon>();
			typeof(UIFacebookIcon).GetField("m_Image", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(icon, image);
			icon.m_defaultFBIcon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

			icon.Setup(SocialGame.Facebook.GetProfilePicture(SocialGame.FriendId));
			Assert.Same(icon.m_defaultFBIcon, image.sprite);
			SocialGame.RunUntil(() => image.sprite != icon.m_defaultFBIcon);

			Assert.NotNull(image.sprite.texture);
		}
	}
}

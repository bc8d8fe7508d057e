using System.IO;
using com.ea.pets.model;
using com.ea.pets.model.proto;
using GameServer;
using leash.game.ui;
using leash.game.usermanager;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 8: the age gate of the title screen, the rate-us feedback, and the sound settings.
	public class TitleAndSettingsTests
	{
		[Fact]
		public void TheCoppaPopupTakesAnAgeThenSavesItRaisesAgeSetAndCloses()
		{
			UIRig.Start(typeof(IUserManager));
			UIRig.Record<COPPAAgeSetEvent>();
			UICoppaPopup coppa = UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.Coppa).GetComponent<UICoppaPopup>();
			StandIn.RunFrames(1);
			UIRig.EndParentAnimation(true);
			Assert.False(coppa.m_ButtonEnabled.activeSelf);

			coppa.OnAccept();
			Assert.Empty(UIRig.Raised);
			coppa.OnSliderChange(12f);
			Assert.True(coppa.m_ButtonEnabled.activeSelf);
			coppa.OnAccept();
			UIRig.EndParentAnimation(false);

			Assert.Single(UIRig.Raised);
			Assert.True(zCurrentUser.instance.HasEnteredAge);
			Assert.Equal(12, zCurrentUser.instance.getInt("COPPAAge", 0, UserDataStore.LocalAndServer));
			Assert.False(UIPopupManager.Instance.IsPopupShowing());
		}

		[Fact]
		public void PleaseRateSendsThePlayersFeedbackToTheGameServer()
		{
			UIRig.Start(typeof(IUserManager));
			Authentication.LoginUser(b => { }, false);
			Pets.Tests.User.UserGame.RunUntil(() => Authentication.IsAuthenticated);
			PleaseRate rate = UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.PleaseRateDialog).GetComponent<PleaseRate>();
			StandIn.RunFrames(1);

			rate.SaveFeedback(new UserFeedbackDTO { Message = "More pets!" });
			Pets.Tests.User.UserGame.RunUntil(() => Pets.Tests.User.UserGame.Server.RequestsTo("/pets/userfeedback/").Count > 0);
			GameServerStandIn.RecordedRequest sent = Pets.Tests.User.UserGame.Server.RequestsTo("/pets/userfeedback/")[0];
			Assert.Equal("POST", sent.Method);
			Assert.Equal("/pets/userfeedback/" + Authentication.Session.UserID, sent.Path);
			Assert.Equal("More pets!", ((UserFeedbackDTO)new Serializer().Deserialize(new MemoryStream(sent.Body), null, typeof(UserFeedbackDTO))).Message);
			Authentication.Logout();
		}

		[Fact]
		public void SoundSettingsTurnMusicAndEffectsOffAndOnForThePlayer()
		{
			UIRig.Start(typeof(IUserManager));
			UIRig.Record<ToggleMusicEvent>();
			GameObject panel = new GameObject("SoundSettings");
			panel.SetActive(false);
			SoundSettings settings = panel.AddComponent<SoundSettings>();
			settings.m_MusicCheckmark = new GameObject("Music");
			settings.m_SFXCheckmark = new GameObject("Sfx");
			panel.SetActive(true);
			Assert.True(settings.m_MusicCheckmark.activeSelf);

			settings.ToggleMusic();
			settings.ToggleSFX();
			Assert.False(settings.m_MusicCheckmark.activeSelf);
			Assert.False(settings.m_SFXCheckmark.activeSelf);
			Assert.False(ZUserKeys.GetBool("EnableMusic", true));
			Assert.Single(UIRig.Raised);

			settings.ToggleMusic();
			Assert.True(ZUserKeys.GetBool("EnableMusic", false));
			Assert.True(settings.m_MusicCheckmark.activeSelf);
		}
	}
}

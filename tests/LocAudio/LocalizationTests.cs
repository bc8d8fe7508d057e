using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Facebook.Unity;
using leash.core.localization;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.localization;
using Pets.Tests.Store;
using StringTableToBinary;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class LocalizationTests
	{
		// The engine reset, reading the Resources/ that the game ships at the repository's root.
		internal static void ResetEngine([CallerFilePath] string thisFile = "")
		{
			StandIn.Reset();
			StandIn.ResourcesPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "Resources"));
		}

		// The localization subsystem as GameStartup registers it, up in GameSystems.
		internal static PetsLocalization StartLocalization(Action<SubsystemContainer.CreatorDefinitions> more = null)
		{
			ResetEngine();
			GameSystems.Instance.Shutdown();
			var definitions = new SubsystemContainer.CreatorDefinitions();
			definitions.Register<IPetsLocalization, PetsLocalization>();
			if (more != null)
			{
				more(definitions);
			}
			Assert.Equal(InitializeResult.Success, GameSystems.Instance.InitializeSynchronous(definitions, new List<ISubsystem>()));
			return (PetsLocalization)GameSystems.Get<IPetsLocalization>();
		}

		[Fact]
		public void LocalizedStringFillsItsTokenAndAMissingKeyShowsAsTheProcessorFormatsIt()
		{
			// The localization that GameStartup registers, in the game started on the map.
			Pets.Tests.User.UserGame.StartOnTheMap();
			PetsLocalization localization = (PetsLocalization)GameSystems.Get<IPetsLocalization>();

			Assert.Equal("en", localization.CurrentLanguageCode);
			Assert.Equal("You got a free life!", PetsLocalization.Get("strings", "#UI_VideoAd_Rewarded", "a free life"));
			Assert.Equal("1d 2h", StringUtils.DateToAbbreviatedString(new TimeSpan(1, 2, 3, 4), false).ProcessedString);
			Assert.Equal("12,345", PetsLocalization.FormatNumber(12345));

			Assert.Equal("***strings-#No_Such_Key***", PetsLocalization.Get("strings", "#No_Such_Key"));
			Assert.Equal("***strings-#No_Such_Key***", PetsLocalization.CreateLocString("strings", "#No_Such_Key").ProcessedString);
		}

		// The screens whose texts showed their keys, reached from the start by the host's input lines on a phone in each
		// language, by a new player of 30 logged in to Facebook on the title: the login promotion's credit, the map's first
		// tutorial, the lives popup and its asked-too-soon dialog, the message centre's rows and its invites (SMS, e-mail,
		// Facebook), the coin store, the welcome offer, the leaderboard's gift, the settings' Facebook button (logged in,
		// then out) and the info screen's usage sharing. No text shows a key or an unfilled {0}.
		[Theory]
		[InlineData("en")]
		[InlineData("es")]
		public void TheScreensShowTheirTextsNotTheirKeysInEnglishAndSpanish(string language)
		{
			const string kTitle = "UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/";
			const string kLives = "UIGlobal/DialogParent/NoMoreLivesPopup(Clone)/";
			const string kMessages = "UIGlobal/DialogParent/MessageCenter(Clone)/";
			const string kMenu = "UIGlobal/DialogParent/SlideOutSagaMenu(Clone)/";
			const string kNetwork = kMenu + "Panel/Settings(Clone)/Networks/NetworkToggleButton(Clone)";
			List<string> shown = new List<string>();
			// The screen's texts, once the label shows, kept.
			void Texts(string label)
			{
				string[] lines = null;
				TestEngine.RunUntil(() => Array.Exists(lines = TestEngine.PrintedLines("texts"), l => l.StartsWith("[host] text " + label + ": ")));
				shown.AddRange(lines);
			}
			// The button pressed once it shows, what the press prints (an invite) kept.
			void Press(string path)
			{
				StoreGame.WaitForButton(path);
				shown.AddRange(TestEngine.PrintedLines("press " + path));
			}
			TestEngine.Fresh();
			Host.Device.Language = language;
			Host.StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(Host.StartScene.kSceneName);
			TestEngine.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>(), slider => slider.isActiveAndEnabled));
			Assert.True(Host.Program.Play("slide UIGlobal/AboveLoadingScreenParent/Coppa(Clone)/AgeSlider 30"));
			Press("UIGlobal/AboveLoadingScreenParent/Coppa(Clone)/Accept");
			Press(kTitle + "Facebook");
			Press("UIGlobal/AboveLoadingScreenParent/FacebookIncentive(Clone)/Collect");
			Press(kTitle + "Play");
			Texts("UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Description");
			Press("UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim");
			Texts("UIGlobal/HUDCanvas/FtueDialog(Clone)/Body");
			StoreGame.LoseALife();	// level 1's round, quit: the tutorial is over and the HUD takes presses
			StoreGame.ClaimMaxsPrize();	// the lost round's prize from Max
			Press("UIGlobal/HUDCanvas/MapHUD(Clone)/NoAdAnchor/TopElements/Lives");
			Texts(kLives + "Title");
			Press(kLives + "AskFriends/Ask");
			Press("UIGlobal/StackedDialogParent/AskForLives(Clone)/Grid/InviteFriendItem");
			Press("UIGlobal/StackedDialogParent/AskForLives(Clone)/Send");
			Press(kLives + "AskFriends/Cooldown");
			Texts("UIGlobal/StackedDialogParent/OKPopup(Clone)/Description");
			Press("UIGlobal/StackedDialogParent/OKPopup(Clone)/OK");
			Press(kLives + "Close");
			Press("UIGlobal/HUDCanvas/MapHUD(Clone)/Mail");
			Texts(kMessages + "Grid/FriendGift(Clone)/Unfulfilled/Fulfill/Label");
			Press(kMessages + "InviteGroup/SMS");
			Press(kMessages + "InviteGroup/Email");
			Press(kMessages + "InviteGroup/Facebook");
			Press(kMessages + "Close");
			Press(StoreGame.kCoinMeter);
			Texts("UIGlobal/DialogParent/CoinStore(Clone)/Items/000/Title");
			Press("UIGlobal/DialogParent/CoinStore(Clone)/Close");
			Press("UIGlobal/HUDCanvas/MapHUD(Clone)/Upsell");
			Texts("UIGlobal/DialogParent/UpsellDialog(Clone)/Name");
			Press("UIGlobal/DialogParent/UpsellDialog(Clone)/Close");
			Press("UIGlobal/HUDCanvas/MapHUD(Clone)/MetaMap");
			Press(kMenu + "Panel/Leaderboard(Clone)/Entries/FriendsLeaderboardEntry(Clone)/Friend/Gift/Send");
			Press(kMenu + "SettingsTab");
			Texts(kNetwork + "/Label");
			Press(kNetwork);	// logs out: the button offers to connect
			Texts(kNetwork + "/Label");
			Press(kMenu + "Panel/Settings(Clone)/InfoAbout");
			Texts("UIGlobal/StackedDialogParent/InfoAbout(Clone)/UsageSharing/Label");

			Assert.Contains(shown, l => l.StartsWith("[host] SMS invite: "));
			Assert.Contains(shown, l => l.StartsWith("[host] e-mail invite: "));
			Assert.Equal(3, FB.StandInSentRequests.Count);	// the ask, the invite and the gift
			foreach (string text in shown.Concat(FB.StandInSentRequests.SelectMany(r => new[] { r.Title, r.Message })))
			{
				Assert.DoesNotContain("***strings-", text ?? string.Empty);
				Assert.DoesNotContain("{0}", text ?? string.Empty);
			}
			TestEngine.Fresh();	// the game stopped, the phone in English again for the tests after
		}

		[Fact]
		public void StringIdsHashTheSameInEveryProcess()
		{
			PetsLocalization localization = StartLocalization();

			// A fixed value: string.GetHashCode would differ from run to run.
			Assert.Equal(-1154977959, StringTableToBinaryGlobal.GetHashCode("#UI_OK"));
			Assert.Equal("OK", localization.GetProcessedString("strings", StringTableToBinaryGlobal.GetHashCode("#UI_OK")));
		}

		[Fact]
		public void AParameterThatIsNotGivenLeavesItsTokenInTheString()
		{
			StartLocalization();

			Assert.Equal("{0} sent you a gift!", PetsLocalization.Get("strings", "#UI_ReceivedGift"));
		}

		[Fact]
		public void BeforeLocalizationIsUpEveryKeyShowsAsMissing()
		{
			ResetEngine();
			GameSystems.Instance.Shutdown();

			Assert.Equal("***strings-#UI_OK***", PetsLocalization.Get("strings", "#UI_OK"));
			Assert.Equal("***strings-#UI_OK***", PetsLocalization.CreateLocString("strings", "#UI_OK").ProcessedString);
		}

		[Fact]
		public void BuiltInStringsAnswerInTheDeviceLanguageOrTheDefault()
		{
			ResetEngine();

			Assert.Equal("Sin espacio", LanguageConfig.Instance.GetBuiltInString("#OutOfSpace_Title", "es"));
			Assert.Equal("OK", LanguageConfig.Instance.GetBuiltInString("#Ok", "xx"));
		}

		[Fact]
		public void LocalizedLabelsAndImagesShowTheirLanguageAndReloadWhenItChanges()
		{
			Pets.Tests.User.UserGame.StartOnTheMap();
			PetsLocalization localization = (PetsLocalization)GameSystems.Get<IPetsLocalization>();
			GameObject go = new GameObject("QuitLabel");
			go.SetActive(false);
			TMPro_LocalizedLabel label = go.AddComponent<TMPro_LocalizedLabel>();
			label.text = "#Quit";
			ZText zText = new GameObject("RetryText").AddComponent<ZText>();
			LocalizedImage logo = new GameObject("Logo").AddComponent<LocalizedImage>();

			go.SetActive(true);
			zText.text = "#Retry";
			logo.SetLocalizedImage("Logo");
			TMPro.TMP_FontAsset englishFont = label.font;

			Assert.Equal("Quit", label.text);
			Assert.Equal("Retry", zText.text);
			Assert.Equal("Logo_en", logo.texture.name);
			Assert.NotNull(englishFont);

			Assert.True(localization.SetLanguage("es"));
			logo.SetLocalizedImage(logo.ImageName);

			Assert.Equal("es", localization.CurrentLanguageCode);
			Assert.Equal("Salir", label.text);
			Assert.Equal("Logo_es", logo.texture.name);
			Assert.NotNull(label.font);
			Assert.NotSame(englishFont, label.font);
		}
	}
}

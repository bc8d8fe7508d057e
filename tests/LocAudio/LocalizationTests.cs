using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using leash.core.localization;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.localization;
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

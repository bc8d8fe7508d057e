using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class SystemDialogScreenTests
	{
		private const string kUpdate = "UIGlobal/Splash/UpdateRequired(Clone)";

		// The served config requires a newer app (its game config's MinVersion above the app's 1.0.0): once past the age
		// gate, the title shows the forced update (UIAppUpdate: its title and text, only Update), whose Update opens the
		// app's store page.
		[Fact]
		public void AServedConfigRequiringANewerVersionShowsTheForcedUpdateWhoseUpdateOpensTheStore()
		{
			TestEngine.Fresh();
			StartScene.Prepare(StandIn.DataPath);
			JObject config = JObject.Parse(StartScene.Server.AppConfigJson);
			config["gameConfigOverrides"]["MinVersion"] = "9.9.9";
			StartScene.Server.AppConfigJson = config.ToString();
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			string coppa = "UIGlobal/AboveLoadingScreenParent/Coppa(Clone)";
			TestEngine.RunUntil(() => Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(s => s.isActiveAndEnabled && Program.PathOf(s.transform) == coppa + "/AgeSlider"));
			Assert.True(Program.Play("slide " + coppa + "/AgeSlider 12"));
			Assert.True(Program.Play("press " + coppa + "/Accept"));

			StoreGame.WaitForButton(kUpdate + "/Forced/Update");
			Assert.Equal("Update Required", StoreGame.Text(kUpdate + "/Title"));
			Assert.Equal("A new version of Pets is out. Update to keep playing!", StoreGame.Text(kUpdate + "/Text"));
			Assert.False(StoreGame.Shows(kUpdate + "/Suggested"));
			StoreGame.Press(kUpdate + "/Forced/Update");
			TestEngine.RunUntil(() => StandIn.OpenedUrls.Count > 0);
			Assert.StartsWith("market://details?id=", StandIn.OpenedUrls.Last());
		}
	}
}

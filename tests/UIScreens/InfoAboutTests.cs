using System.Linq;
using Host;
using leash.game.ui;
using Pets.Tests.Store;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class InfoAboutTests
	{
		private const string kMenu = "UIGlobal/DialogParent/SlideOutSagaMenu(Clone)/";
		private const string kInfo = "UIGlobal/StackedDialogParent/InfoAbout(Clone)/";
		private const string kPreRound = "UIGlobal/DialogParent/PreRoundPopup(Clone)/";
		private const string kHelp = "UIGlobal/StackedDialogParent/HelpCenter(Clone)/";

		// After level 1, on the map: level 2's node opens its pre-round popup titled with its number; the menu's settings
		// open the info screen: it shows the game's version and the player's id, and its privacy link opens in the phone's browser; the help centre's support link opens with the player's device and version.
		[Fact]
		public void TheInfoScreenShowsTheVersionAndPlayerIdAndItsLinksOpen()
		{
			StoreGame.ToTheMap();	// level 1 won (host/level1.txt)
			TestEngine.RunUntil(() => !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
			const string kNode = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";
			var nodes = Program.ActiveButtons().Where(b => Program.PathOf(b.transform) == kNode).ToList();
			Assert.True(Program.Play("press " + kNode + " " + (1 + nodes.FindIndex(b => b.GetComponent<MapNode>().m_LevelLabel.text == "2"))));
			StoreGame.WaitForButton(kPreRound + "Close");
			Assert.Contains("[host] text " + kPreRound + "Title: Level 2", TestEngine.PrintedLines("texts"));
			StoreGame.Press(kPreRound + "Close");
			TestEngine.RunUntil(() => !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
			StoreGame.Press("UIGlobal/HUDCanvas/MapHUD(Clone)/MetaMap");
			StoreGame.Press(kMenu + "SettingsTab");
			StoreGame.Press(kMenu + "Panel/Settings(Clone)/InfoAbout");
			StoreGame.WaitForButton(kInfo + "Privacy");
			string[] texts = TestEngine.PrintedLines("texts");
			Assert.Contains("[host] text " + kInfo + "Version: Version 1.0", texts);
			Assert.Contains("[host] text " + kInfo + "PlayerID: Player ID: " + Authentication.Session.UserID, texts);
			Assert.Contains("[host] open url: https://www.example.com/pets/privacy", TestEngine.PrintedLines("press " + kInfo + "Privacy"));

			StoreGame.Press(kInfo + "Close");
			StoreGame.Press(kMenu + "Panel/Settings(Clone)/HelpCenter");
			StoreGame.WaitForButton(kHelp + "Support");
			string support = Assert.Single(TestEngine.PrintedLines("press " + kHelp + "Support"), l => l.StartsWith("[host] open url:"));
			Assert.StartsWith("[host] open url: https://support.example.com/pets?device=", support);
			Assert.EndsWith("&version=1.0.0", support);
		}
	}
}

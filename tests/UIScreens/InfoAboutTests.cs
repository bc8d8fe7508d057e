using System;
using System.IO;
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
		private const string kHelp = "UIGlobal/StackedDialogParent/HelpCenter(Clone)/";

		// What the host prints for the input line.
		private static string[] Printed(string line)
		{
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try
			{
				Assert.True(Program.Play(line));
			}
			finally
			{
				Console.SetOut(console);
			}
			return printed.ToString().Split('\n').Select(l => l.Trim()).ToArray();
		}

		// After level 1, on the map: the menu's settings open the info screen: it shows the game's version and the player's id, and its
		// privacy link opens in the phone's browser; the help centre's support link opens with the player's device and version.
		[Fact]
		public void TheInfoScreenShowsTheVersionAndPlayerIdAndItsLinksOpen()
		{
			StoreGame.ToTheMap();	// level 1 won (host/level1.txt)
			TestEngine.RunUntil(() => !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
			StoreGame.Press("UIGlobal/HUDCanvas/MapHUD(Clone)/MetaMap");
			StoreGame.Press(kMenu + "SettingsTab");
			StoreGame.Press(kMenu + "Panel/Settings(Clone)/InfoAbout");
			StoreGame.WaitForButton(kInfo + "Privacy");
			string[] texts = Printed("texts");
			Assert.Contains("[host] text " + kInfo + "Version: Version 1.0", texts);
			Assert.Contains("[host] text " + kInfo + "PlayerID: Player ID: " + Authentication.Session.UserID, texts);
			Assert.Contains("[host] open url: https://www.example.com/pets/privacy", Printed("press " + kInfo + "Privacy"));

			StoreGame.Press(kInfo + "Close");
			StoreGame.Press(kMenu + "Panel/Settings(Clone)/HelpCenter");
			StoreGame.WaitForButton(kHelp + "Support");
			string support = Assert.Single(Printed("press " + kHelp + "Support"), l => l.StartsWith("[host] open url:"));
			Assert.StartsWith("[host] open url: https://support.example.com/pets?device=", support);
			Assert.EndsWith("&version=1.0.0", support);
		}
	}
}

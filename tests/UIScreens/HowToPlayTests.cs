using System.Linq;
using Host;
using leash.game.ui;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class HowToPlayTests
	{
		private const string kMenu = "UIGlobal/DialogParent/SlideOutSagaMenu(Clone)/";
		private const string kHowToPlay = "UIGlobal/DialogParent/HowToPlay(Clone)";

		// After level 1 (host/level1.txt), on the map: the chapter's nodes show their level numbers; the map menu's settings open
		// the help centre, whose How to Play lists the entries the player's level reaches (matching; the hammer's entry
		// waits for level 7) with their titles and texts, and Close closes it.
		[Fact]
		public void TheMapNodesShowTheirNumbersAndHowToPlayShowsItsEntriesTexts()
		{
			StoreGame.ToTheMap();	// level 1 won (host/level1.txt)
			TestEngine.RunUntil(() => !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
			MapNode[] nodes = Object.FindObjectsOfType<MapNode>().Where(n => n.transform.parent.parent.parent.name == "MapZone_DogParkSmall(Clone)").ToArray();
			Assert.Equal(Enumerable.Range(1, 13).Select(n => n.ToString()).Concat(new[] { "13" }), nodes.Select(n => n.m_LevelLabel.text).OrderBy(t => int.Parse(t)));

			StoreGame.Press("UIGlobal/HUDCanvas/MapHUD(Clone)/MetaMap");
			StoreGame.Press(kMenu + "SettingsTab");
			StoreGame.Press(kMenu + "Panel/Settings(Clone)/HelpCenter");
			StoreGame.Press("UIGlobal/StackedDialogParent/HelpCenter(Clone)/HowToPlay");
			StoreGame.WaitForButton(kHowToPlay + "/Close");
			HowToPlayEntry entry = Assert.Single(GameObject.Find(kHowToPlay).GetComponentsInChildren<HowToPlayEntry>());
			Assert.Equal("Match Three", StoreGame.Text(Program.PathOf(entry.transform) + "/Title"));
			Assert.Equal("Swap two pieces side by side to line up three or more of a kind.", StoreGame.Text(Program.PathOf(entry.transform) + "/Content"));

			StoreGame.Press(kHowToPlay + "/Close");
			TestEngine.RunUntil(() => GameObject.Find(kHowToPlay) == null);
		}
	}
}

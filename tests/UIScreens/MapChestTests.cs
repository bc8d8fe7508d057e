using Host;
using Pets.Tests.Store;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class MapChestTests
	{
		private const string kChest = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Chest/TreasureChest(Clone)";
		private const string kPopup = "UIGlobal/DialogParent/MapRewardPopup(Clone)";
		private const string kCoins = "UIGlobal/HUDCanvas/MapHUD(Clone)/NoAdAnchor/TopElements/Coins/Balance";

		// A tester's start at level 14 (levels 1 to 13 won with a star each) on the map: the Dog Park's chest (the app
		// config's end-of-chapter rewards: a life for 12 stars, then 20 coins for 13) is earned; its press opens its popup,
		// whose Collect gives the reward and the chest becomes the next; the 20 coins reach the wallet, and the collected
		// chest's popup has no Collect.
		[Fact]
		public void TheEarnedMapChestOpensItsPopupAndGivesItsGiftOnce()
		{
			UserGame.StartOnTheMap(startupLevel: 14);
			StoreGame.WaitForButton(kChest);
			Assert.Equal("13/12", StoreGame.Text(kChest + "/Stars/Count"));

			StoreGame.Press(kChest);
			StoreGame.WaitForButton(kPopup + "/Collect");
			Assert.Equal("Treasure Found!", StoreGame.Text(kPopup + "/Title"));
			Assert.Equal("13/12", StoreGame.Text(kPopup + "/Stars/Count"));
			Assert.Equal("1", StoreGame.Text(kPopup + "/Reward0/Count"));	// a life
			StoreGame.Press(kPopup + "/Collect");
			TestEngine.RunUntil(() => GameObject.Find(kPopup) == null && StoreGame.Shows(kChest) && StoreGame.Text(kChest + "/Stars/Count") == "13/13");

			StoreGame.Press(kChest);
			StoreGame.WaitForButton(kPopup + "/Collect");
			Assert.Equal("20", StoreGame.Text(kPopup + "/Reward0/Count"));
			StoreGame.Press(kPopup + "/Collect");
			TestEngine.RunUntil(() => GameObject.Find(kPopup) == null && StoreGame.Text(kCoins) == "20");

			StoreGame.Press(kChest);
			StoreGame.WaitForButton(kPopup + "/Close");
			Assert.DoesNotContain(Program.ActiveButtons(), b => Program.PathOf(b.transform) == kPopup + "/Collect");
			StoreGame.Press(kPopup + "/Close");
			TestEngine.RunUntil(() => GameObject.Find(kPopup) == null);
			Assert.Equal("20", StoreGame.Text(kCoins));
		}
	}
}

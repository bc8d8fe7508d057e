using Host;
using Xunit;

namespace Pets.Tests.Store
{
	public class SpendTests
	{
		private const string kLives = "UIGlobal/HUDCanvas/MapHUD(Clone)/NoAdAnchor/TopElements/Lives";
		private const string kRefill = "UIGlobal/DialogParent/NoMoreLivesPopup(Clone)/Refill";

		// Coins spent: the lives popup's Refill buys the lives back with the wallet's coins (the shipped seeded coins and Max's
		// prize for the first round lost), and the coin meter shows what is left; a refill the coins left can't pay for spends
		// nothing and opens the contextual coin store, with the packs that make up what is missing.
		[Fact]
		public void ARefillSpendsItsCoinsAndOneShortOfCoinsOpensTheContextualStore()
		{
			StoreGame.ToTheMap();
			string user = Authentication.Session.UserID;
			StoreGame.LoseALife();
			StoreGame.ClaimMaxsPrize();
			leash.game.progress.IPlayerLives lives = leash.core.subsystems.GameSystems.Get<leash.game.progress.IPlayerLives>();
			Assert.False(lives.maxed);

			StoreGame.Press(kLives);
			StoreGame.Press(kRefill);
			TestEngine.RunUntil(() => lives.maxed);

			Assert.Equal(100 + 20 - 60, StartScene.Server.WalletBalance(user));
			TestEngine.RunUntil(() => StoreGame.Text(StoreGame.kCoinMeter + "/Balance") == "60");

			StoreGame.LoseALife();
			StoreGame.Press(kLives);
			StoreGame.Press(kRefill);
			TestEngine.RunUntil(() => lives.maxed && StoreGame.Text(StoreGame.kCoinMeter + "/Balance") == "0");

			StoreGame.LoseALife();
			StoreGame.Press(kLives);
			StoreGame.Press(kRefill);
			StoreGame.WaitForButton("UIGlobal/StackedDialogParent/ContextualCoinStore(Clone)/Items/000/Buy");

			Assert.False(lives.maxed);
			Assert.Contains("100", StoreGame.Text("UIGlobal/StackedDialogParent/ContextualCoinStore(Clone)/Items/000/Quantity"));	// the one pack
			Assert.Null(UnityEngine.GameObject.Find("UIGlobal/StackedDialogParent/ContextualCoinStore(Clone)/Items/001"));
			Assert.Equal(0, StartScene.Server.WalletBalance(user));
			Assert.Equal("0", StoreGame.Text(StoreGame.kCoinMeter + "/Balance"));
		}
	}
}

using Host;
using Xunit;

namespace Pets.Tests.Store
{
	public class CoinStoreTests
	{
		private const string kStore = "UIGlobal/DialogParent/CoinStore(Clone)";
		private const string kResult = "UIGlobal/StackedDialogParent/PurchaseConfirmation(Clone)";

		// The coin meter opens the coin store: the starter pack, a row for each coin pack of the shipped catalogue at the
		// store's price, no offer wall (the ad service has no offers); a pack bought answers unpaid: the purchase's result
		// shows its failure and the wallet keeps its coins. The HUD's upsell button opens the upsell on sale.
		[Fact]
		public void TheCoinMeterOpensTheStoreOfTheCataloguesPacksAndAnUnpaidPurchaseShowsItsFailure()
		{
			StoreGame.ToTheMap();
			string balance = StoreGame.Text(StoreGame.kCoinMeter + "/Balance");
			long wallet = StartScene.Server.WalletBalance(Authentication.Session.UserID);

			StoreGame.Press(StoreGame.kCoinMeter);
			StoreGame.WaitForButton(kStore + "/Items/000/Buy");

			// The login promotion's reward, claimed on the way to the first map visit: the store's day of bonus coins.
			Assert.Equal("50% more coins on every pack for 24 hours!", StoreGame.Text(kStore + "/AdsLabel"));
			Assert.Equal("Starter Pack", StoreGame.Text(kStore + "/Items/StarterPack/Title"));	// the shipped starter pack, levels 1-10
			Assert.Contains("$1.99", StoreGame.Text(kStore + "/Items/StarterPack/Price"));
			Assert.False(StoreGame.Shows(kStore + "/AdButtons/OfferWall"));	// the ad service's answer: no offers
			Assert.Equal("A Pile of Coins", StoreGame.Text(kStore + "/Items/000/Title"));
			// (The row puts its coins and price through the string table, which marks them as missing strings.)
			Assert.Contains("100", StoreGame.Text(kStore + "/Items/000/Quantity"));
			Assert.Contains("$0.99", StoreGame.Text(kStore + "/Items/000/Price"));
			Assert.Contains("$4.99", StoreGame.Text(kStore + "/Items/002/Price"));
			Assert.Contains("$9.99", StoreGame.Text(kStore + "/Items/003/Price"));

			StoreGame.Press(kStore + "/Items/000/Buy");
			StoreGame.WaitForButton(kResult + "/OK");

			Assert.True(StoreGame.Shows(kResult + "/Failure"));
			Assert.False(StoreGame.Shows(kResult + "/Success"));
			Assert.Equal("Your purchase could not be completed.", StoreGame.Text(kResult + "/Failure/Message"));
			Assert.Equal(wallet, StartScene.Server.WalletBalance(Authentication.Session.UserID));
			Assert.Equal(balance, StoreGame.Text(StoreGame.kCoinMeter + "/Balance"));
			Assert.Equal(100, wallet);	// the shipped config's seeded coins

			// The map HUD's upsell button opens the shipped upsell: sold for its product's price.
			StoreGame.Press(kResult + "/OK");
			StoreGame.Press(kStore + "/Close");
			StoreGame.Press("UIGlobal/HUDCanvas/MapHUD(Clone)/Upsell");
			StoreGame.WaitForButton("UIGlobal/DialogParent/UpsellDialog(Clone)/Purchase");
			Assert.Equal("2.99", StoreGame.Text("UIGlobal/DialogParent/UpsellDialog(Clone)/Purchase/Price"));
		}
	}
}

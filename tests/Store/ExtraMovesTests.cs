using System.Linq;
using Host;
using Xunit;

namespace Pets.Tests.Store
{
	public class ExtraMovesTests
	{
		private const string kOffer = "UIGlobal/DialogParent/OutOfMoves(Clone)";

		// The round's moves played until they run out.
		private static void PlayUntilTheOffer()
		{
			StoreGame.PlayMatches(() => global::Puzzle.get.movesEvent.movesLeft == 0, 30);
			StoreGame.WaitForButton(kOffer + "/PlayOn");
		}

		// Level 3 (a tester's start, `-startuplevel 3`) is lost on its three moves: the out-of-moves offer sells five more
		// for its price with the wallet's coins (the shipped seeded coins, fetched by the purchase: the tester's start skips
		// the map, which fetches them) and the round goes on; quit, the map's coin meter shows what is left. Level 3 played
		// again and lost: the offer's bank shows it with Max's prize for the lost round, which buys five more; lost again,
		// more moves it can't pay for spend nothing and open the contextual coin store, closed back to the offer.
		[Fact]
		public void ExtraMovesSpendTheirCoinsAndMovesShortOfCoinsOpenTheContextualStore()
		{
			StoreGame.StartTheRound(3);
			PlayUntilTheOffer();
			string user = Authentication.Session.UserID;
			string[] texts = TestEngine.PrintedLines("texts");
			Assert.Contains(texts, l => l.StartsWith("[host] text " + kOffer + "/Price: ") && l.Contains("60"));
			Assert.Contains(texts, l => l.StartsWith("[host] text " + kOffer + "/Quantity: ") && l.Contains("+5"));

			StoreGame.Press(kOffer + "/PlayOn");
			TestEngine.RunUntil(() => global::Puzzle.get.movesEvent.movesLeft == 5);

			Assert.Equal(100 - 60, StartScene.Server.WalletBalance(user));
			StoreGame.QuitTheRound();
			StoreGame.WaitForButton(StoreGame.kCoinMeter);
			TestEngine.RunUntil(() => TestEngine.PrintedLines("texts").Contains("[host] text " + StoreGame.kCoinMeter + "/Balance: 40"));

			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			StoreGame.Press("UIGlobal/DialogParent/CreditConfirm(Clone)/Claim");	// the login promotion's, on the first map visit
			StoreGame.ClaimMaxsPrize();	// the lost round's: 40 + 20
			StoreGame.WaitForButton("pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)");
			Assert.True(Program.Play("press pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone) 3"));
			StoreGame.Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
			TestEngine.RunUntil(() => introDone, 60);
			PlayUntilTheOffer();
			Assert.Contains("[host] text " + kOffer + "/Bank/Balance: 60", TestEngine.PrintedLines("texts"));
			StoreGame.Press(kOffer + "/PlayOn");
			TestEngine.RunUntil(() => global::Puzzle.get.movesEvent.movesLeft == 5);
			PlayUntilTheOffer();
			StoreGame.Press(kOffer + "/PlayOn");
			StoreGame.WaitForButton("UIGlobal/StackedDialogParent/ContextualCoinStore(Clone)/Items/000/Buy");

			Assert.Equal(0, global::Puzzle.get.movesEvent.movesLeft);
			Assert.Equal(0, StartScene.Server.WalletBalance(user));
			StoreGame.Press("UIGlobal/StackedDialogParent/ContextualCoinStore(Clone)/Close");
			StoreGame.WaitForButton(kOffer + "/Quit");	// the offer again: more moves or the round given up
		}
	}
}

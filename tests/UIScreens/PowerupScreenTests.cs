using Host;
using leash.core.subsystems;
using leash.game;
using Pets.Tests.Puzzle;
using Pets.Tests.Store;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class PowerupScreenTests
	{
		private const string kHammer = "UIGlobal/HUDCanvas/GameHUD(Clone)/Powerup0/UIPowerup(Clone)";	// unlocked at level 7
		private const string kConfirm = "UIGlobal/DialogParent/PowerupConfirm(Clone)";
		private const string kActivation = "UIGlobal/HUDCanvas/PowerupActivation(Clone)";
		private const string kOffer = "UIGlobal/StackedDialogParent/PowerupConfirm(Clone)";	// over the pre-round popup
		private const string kNode = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";
		private const string kSlot = "UIGlobal/DialogParent/PreRoundPopup(Clone)/Powerups/Slot{0}/PreGamePowerupButton(Clone)";

		// In level 8's round (the tester's start), the hammer, unlocked at level 7 with none given: its HUD button opens the
		// confirm dialog (its description and price), whose Buy pays for it with coins; then the button opens its
		// activation screen, whose Cancel takes it back unused, and once more, a touched piece uses it and the screen goes.
		[Fact]
		public void TheHammerWithNoneOpensItsConfirmDialogThenItsActivationScreenWhichCancelsOrGoesOnUse()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 8);
			PowerupInventoryItem hammer = GameSystems.Get<IGameManager>().powerupInventory.getInv("#Powerup_Friend_Title");
			Assert.Equal(0, hammer.available);

			StoreGame.Press(kHammer);
			StoreGame.WaitForButton(kConfirm + "/Buy");
			Assert.Equal("Tap a piece to smash it.", StoreGame.Text(kConfirm + "/Description"));
			Assert.Equal("90", StoreGame.Text(kConfirm + "/Price"));
			StoreGame.Press(kConfirm + "/Buy");
			TestEngine.RunUntil(() => hammer.available == 3 && GameObject.Find(kConfirm) == null);
			Assert.False(board.Puzzle.IsPowerupInProgress);

			StoreGame.Press(kHammer);
			StoreGame.WaitForButton(kActivation + "/Cancel");
			Assert.Equal("Tap a piece to smash it.", StoreGame.Text(kActivation + "/Description"));
			Assert.True(StoreGame.Shows(kActivation + "/Hammer"));
			Assert.False(StoreGame.Shows(kActivation + "/RowColumnClear"));
			StoreGame.Press(kActivation + "/Cancel");
			TestEngine.RunUntil(() => !board.Puzzle.IsPowerupInProgress && GameObject.Find(kActivation) == null);
			Assert.Equal(3, hammer.available);

			StoreGame.Press(kHammer);
			StoreGame.WaitForButton(kActivation + "/Cancel");
			board.Tap(new CRPair(2, 2));
			TestEngine.RunUntil(() => !board.Puzzle.IsPowerupInProgress && GameObject.Find(kActivation) == null);
			Assert.Equal(2, hammer.available);
		}

		// On level 11's pre-round popup (a tester's start showing the map, past level 1's tutorial) the player has no pregame
		// powerup: the line clear's slot offers it (its description and price), bought with the seeded coins it is chosen and
		// placed on the board as the round starts; the bomb's slot then offers it too, and its Buy, for want of coins,
		// spends nothing and opens the contextual coin store, closed back to the offer.
		[Fact]
		public void BothPregameOffersShowTheirDescriptionOneIsBoughtAndPlacedTheOtherIsRefusedForWantOfCoins()
		{
			UserGame.StartOnTheMap(() => ZUserKeys.SetBool("HasSeenLevel1FTUE", true), startupLevel: 11);
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			PowerupInventoryEvent inventory = GameSystems.Get<IGameManager>().powerupInventory;
			PowerupInventoryItem lineClear = inventory.getInv("#Powerup_Pregame_Lineclear"), bomb = inventory.getInv("#Powerup_Pregame_Bomb");
			StoreGame.WaitForButton(kNode);
			Assert.True(Program.Play("press " + kNode + " 11"));

			StoreGame.Press(string.Format(kSlot, 0));
			StoreGame.WaitForButton(kOffer + "/Buy");
			Assert.Equal("Start the round with a line clear on the board.", StoreGame.Text(kOffer + "/Description"));
			Assert.Equal("75", StoreGame.Text(kOffer + "/Price"));
			StoreGame.Press(kOffer + "/Buy");
			TestEngine.RunUntil(() => lineClear.available == 3 && StoreGame.Shows(string.Format(kSlot, 0) + "/selected"));	// once its doober lands

			StoreGame.Press(string.Format(kSlot, 1));
			StoreGame.WaitForButton(kOffer + "/Buy");
			Assert.Equal("Start the round with a bomb on the board.", StoreGame.Text(kOffer + "/Description"));
			Assert.Equal("90", StoreGame.Text(kOffer + "/Price"));
			StoreGame.Press(kOffer + "/Buy");
			StoreGame.Press("UIGlobal/DialogParent/ContextualCoinStore(Clone)/Close");	// on top, the others stacked under it
			StoreGame.Press("UIGlobal/DialogParent/PowerupConfirm(Clone)/Close");
			Assert.Equal(0, bomb.available);
			Assert.Equal(100 - 75, TestEngine.Server.WalletBalance(Authentication.Session.UserID));

			StoreGame.Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
			TestEngine.RunUntil(() => introDone, 60);
			Assert.Equal(2, lineClear.available);
			Assert.Single(global::Puzzle.get.allPieces, p => p.m_PieceType.ToString().EndsWith("_RowClear") || p.m_PieceType.ToString().EndsWith("_ColumnClear"));
			Assert.DoesNotContain(global::Puzzle.get.allPieces, p => p.m_PieceType.ToString().EndsWith("_AreaBomb"));
		}
	}
}

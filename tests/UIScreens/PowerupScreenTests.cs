using Host;
using leash.core.subsystems;
using leash.game;
using Pets.Tests.Puzzle;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class PowerupScreenTests
	{
		private const string kHammer = "UIGlobal/HUDCanvas/GameHUD(Clone)/Powerup0/UIPowerup(Clone)";	// unlocked at level 7
		private const string kConfirm = "UIGlobal/DialogParent/PowerupConfirm(Clone)";
		private const string kActivation = "UIGlobal/HUDCanvas/PowerupActivation(Clone)";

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
	}
}

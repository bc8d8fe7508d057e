using System.Globalization;
using Host;
using leash.core.subsystems;
using leash.game;
using leash.game.ui;
using leash.game.characterCameo;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class CameoTests
	{
		// Job 8: at level 10 (a tester's start, `-startuplevel 10`: past the hammer's unlock level) the player has no hammer:
		// its HUD button offers three for coins, bought with the seeded coins, and the hammer is taken up; a tap on a spot (the
		// host's lines) plays the puzzle's cameo for it (the host's cameo data and prefab) on that spot; the clip's events hit
		// the spot and end the cameo; the round goes on.
		[Fact]
		public void AHammerBoughtAndUsedInTheRoundPlaysItsCameoOnTheTouchedSpotAndTheRoundGoesOn()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 10);
			PowerupInventoryItem hammer = GameSystems.Get<IGameManager>().powerupInventory.getInv("#Powerup_Friend_Title");
			Assert.Equal(0, hammer.available);
			CRPair crTarget = new CRPair(2, 2);
			PuzzlePiece target = board.Puzzle.GetPiece(crTarget);
			Vector2 spot = board.ScreenOf(crTarget);

			Assert.True(Program.Play("press UIGlobal/HUDCanvas/GameHUD(Clone)/Powerup0/UIPowerup(Clone)"));
			PuzzleBoard.WaitForButton("UIGlobal/DialogParent/PowerupConfirm(Clone)/Buy");
			Assert.True(Program.Play("press UIGlobal/DialogParent/PowerupConfirm(Clone)/Buy"));
			// Bought; once its doober lands, the hammer is taken up at once.
			PuzzleBoard.RunUntil(() => hammer.available == 3 && board.Puzzle.IsPowerupInProgress && !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
			Assert.Equal(10, TestEngine.Server.WalletBalance(Authentication.Session.UserID));	// 100 seeded, 90 paid
			Assert.True(Program.Play("wait 10"));
			Assert.True(Program.Play(string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", spot.x, spot.y)));

			Assert.True(board.Puzzle.CameoController.IsPlayingCameo);
			CharacterCameoAnimation cameo = board.Puzzle.m_pBoardRoot.GetComponentInChildren<CharacterCameoAnimation>();
			Assert.Equal(0, Vector3.Distance(board.Puzzle.GetBoardCell(crTarget).transform.position, cameo.transform.position), 3);
			Assert.Same(target, board.Puzzle.GetPiece(crTarget));	// not hit before the cameo's trigger
			PuzzleBoard.RunUntil(() => !board.Puzzle.IsPowerupInProgress);

			Assert.False(board.Puzzle.CameoController.IsPlayingCameo);
			Assert.True(cameo == null);
			Assert.NotSame(target, board.Puzzle.GetPiece(crTarget));
			int nMovesLeft = board.Puzzle.movesEvent.movesLeft;
			board.PlayAMatch();
			Assert.Equal(nMovesLeft - 1, board.Puzzle.movesEvent.movesLeft);
			Assert.Empty(board.BoardErrors());
		}
	}
}

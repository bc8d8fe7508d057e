using System.Globalization;
using Host;
using leash.game.characterCameo;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class CameoTests
	{
		// Job 8: a hammer used in the round (its HUD button, then a spot, on the host's lines) plays the puzzle's cameo for it
		// (the host's cameo data and prefab) on that spot; the clip's events hit the spot and end the cameo; the round goes on.
		[Fact]
		public void AHammerUsedInTheRoundPlaysItsCameoOnTheTouchedSpotAndTheRoundGoesOn()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PowerupInventoryItem hammer;
			board.HammerButton(1, out hammer);
			CRPair crTarget = new CRPair(2, 2);
			PuzzlePiece target = board.Puzzle.GetPiece(crTarget);
			Vector2 spot = board.ScreenOf(crTarget);

			Assert.True(Program.Play("press UIGlobal/HUDCanvas/GameHUD(Clone)/Powerup0/UIPowerup(Clone)"));
			Assert.True(Program.Play(string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", spot.x, spot.y)));

			Assert.True(board.Puzzle.CameoController.IsPlayingCameo);
			CharacterCameoAnimation cameo = board.Puzzle.m_pBoardRoot.GetComponentInChildren<CharacterCameoAnimation>();
			Assert.Equal(board.Puzzle.GetBoardCell(crTarget).transform.position, cameo.transform.position);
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

using leash.game.powerups;
using Pets.Tests.Puzzle;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class PowerupsTests
	{
		[Fact]
		public void PowerupDefinitionManagerLoadsTheCatalogueThatGiftsAreLookedUpIn()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IPowerupDefinitionManager)));

			Powerups catalogue = UserGame.Get<IPowerupDefinitionManager>().PowerupsDB;
			Assert.NotNull(catalogue);
			Assert.Contains(catalogue.m_Powerups, p => p.m_DisplayName == "#Powerup_Pregame_Bomb" && p.m_PreGame);
			Powerup hammer = zFriendFlixUser.getPowerup(zFriendFlixUser.GiftTypes.PowerupTileclear);
			Assert.Equal("#Powerup_Friend_Title", hammer.m_DisplayName);
			Assert.Equal(7, hammer.findUnlockLevel);
		}

		[Fact]
		public void ASpawnPiecePowerupPutsItsPieceOnTheChosenSpot()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PowerupInventoryItem powerup;
			board.HammerButton(1, out powerup);
			powerup.getPowerup.m_Prefab = Resources.Load<GameObject>("Puzzle/Pieces/P3");
			BoardSpot spot = board.Puzzle.GetBoardSpot(new CRPair(3, 1));
			PuzzlePiece before = spot.puzzlePiece;

			PowerupSetup setup = new PowerupSetupSpawnPiece();
			setup.DoSetup(powerup, spot, board.Puzzle.transform, board.Puzzle);
			StandIn.RunFrames(30);

			Assert.NotSame(before, spot.puzzlePiece);
			Assert.Equal(CommonLevelSetRes.ePrefabTypes.P3, spot.puzzlePiece.m_PieceType);
			Assert.Same(powerup, spot.puzzlePiece.powerupItem);
			Assert.Empty(board.BoardErrors());
		}
	}
}

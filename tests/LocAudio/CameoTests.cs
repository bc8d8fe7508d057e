using System.Collections.Generic;
using leash.game.characterCameo;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class CameoTests
	{
		// Job 8: a powerup's character cameo (on by default in the debug menu) plays on the touched spot, hits it on its
		// trigger and ends on its complete event.
		[Fact]
		public void AHammerPowerupPlaysItsCharacterCameoOnTheTouchedSpotUntilTheCameoEnds()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PowerupInventoryItem hammer;
			UIPowerupButton button = board.HammerButton(1, out hammer);
			// The puzzle prefab's cameo for the hammer: a character whose animation events trigger the hit and end the cameo.
			GameObject cameoPrefab = new GameObject("HammerCameo");
			cameoPrefab.AddComponent<CharacterCameoAnimation>();
			CharacterCameoPowerupData data = ScriptableObject.CreateInstance<CharacterCameoPowerupData>();
			data.PowerupType = hammer.getPowerup.m_GiftType;
			data.CameoPrefab = cameoPrefab;
			data.DynamicLocation = true;
			board.Puzzle.CameoController.m_CameoPowerupData = new List<CharacterCameoPowerupData> { data };
			CRPair crTarget = new CRPair(2, 2);
			PuzzlePiece target = board.Puzzle.GetPiece(crTarget);

			button.ButtonPressed();
			StandIn.RunFrames(5);
			board.Tap(crTarget);
			StandIn.RunFrames(30);

			Assert.True(board.Puzzle.CameoController.IsPlayingCameo);
			CharacterCameoAnimation cameo = board.Puzzle.m_pBoardRoot.GetComponentInChildren<CharacterCameoAnimation>();
			Assert.NotNull(cameo);
			Assert.Same(target, board.Puzzle.GetPiece(crTarget));

			cameo.SendCameoTriggerEvent();
			StandIn.RunFrames(60);
			Assert.NotSame(target, board.Puzzle.GetPiece(crTarget));
			cameo.SendCameoCompleteEvent();
			StandIn.RunFrames(300);

			Assert.False(board.Puzzle.CameoController.IsPlayingCameo);
			Assert.True(cameo == null);
			Assert.False(board.Puzzle.IsPowerupInProgress);
			Assert.Empty(board.BoardErrors());
		}
	}
}

using System.Linq;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class PuzzleHudTests
	{
		// The puzzle HUD the round builds follows the round: a played move shows the moves left the round raised,
		// and one extra move given (IncrementDisplayEvent, a friend's win) is added to the count at once.
		[Fact]
		public void HudShowsMovesLeftAndAddedMoves()
		{
			using (PuzzleBoard board = PuzzleBoard.Start())
			{
				UIGameHUD hud = Object.FindObjectOfType<UIGameHUD>();
				hud.enabled = true;
				board.PlayAMatch();
				StandIn.RunFrames(120);

				int movesLeft = board.Raised<PuzzleMovesEvent>().Last().movesLeft;
				Assert.Equal(movesLeft.ToString(), hud.m_UnityMoves.text);

				ZEventSystem.Raise(new IncrementDisplayEvent(zFriendFlixUser.GiftTypes.ExtraMoves, 1));
				Assert.Equal((movesLeft + 1).ToString(), hud.m_UnityMoves.text);
			}
		}
	}
}

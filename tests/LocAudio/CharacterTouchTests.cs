using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class CharacterTouchTests
	{
		[Fact]
		public void TappingACharacterOnThePuzzleSceneRaisesCharacterTouchEvent()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			// A character standing over the board's corner spot, with its touch box.
			GameObject character = new GameObject("Character");
			Vector3 corner = board.Puzzle.transform.TransformPoint(board.Puzzle.GetBoardSpot(new CRPair(0, 0)).localPosition);
			Vector3 next = board.Puzzle.transform.TransformPoint(board.Puzzle.GetBoardSpot(new CRPair(1, 1)).localPosition);
			float spot = Mathf.Min(Mathf.Abs(next.x - corner.x), Mathf.Abs(next.y - corner.y)) * 0.5f;
			character.transform.position = corner;
			character.AddComponent<BoxCollider>().size = new Vector3(spot, spot, 50f);
			character.AddComponent<Character_Touch_Listener>().m_Character = "Hank";
			StandIn.RunFrames(1);
			string touched = null;
			ZEventSystem.EventDelegate<CharacterTouchEvent> onTouch = e => touched = e.Character;
			ZEventSystem.AddListener(onTouch);

			board.Tap(new CRPair(4, 4));
			Assert.Null(touched);
			board.Tap(new CRPair(0, 0));
			ZEventSystem.RemoveListener(onTouch);

			Assert.Equal("Hank", touched);
		}
	}
}

using System.Collections.Generic;
using System.Globalization;
using Host;
using Pets.Tests.Puzzle;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class CharacterTouchTests
	{
		// Max on the map (the host's Map/Max): a tap beside him raises nothing; a tap on him raises his touch and he is petted.
		[Fact]
		public void TappingMaxOnTheMapRaisesCharacterTouchEventAndHeIsPetted()
		{
			UserGame.StartOnTheMap();
			Relationship max = Relationship.Instance;

			List<string> touched = Taps(Camera.main, max.m_SitCollider.transform.position);

			Assert.Equal(new[] { "max" }, touched);
			Assert.True(max.m_Animator.GetBool("pet"));
		}

		// Max on the puzzle scene (the host's Puzzle/PuzzleScene), below the board: the same.
		[Fact]
		public void TappingMaxOnTheBoardRaisesCharacterTouchEvent()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			Puzzle_Character max = ZEnvironment.get.GetComponentInChildren<Puzzle_Character>();

			List<string> touched = Taps(ZEnvironment.get.m_SceneCamera, max.transform.position);

			Assert.Equal(new[] { "max" }, touched);
			Assert.Empty(board.BoardErrors());
		}

		// The characters touched by a tap beside the point (two units to its right), then a tap on it, on the host's lines.
		internal static List<string> Taps(Camera camera, Vector3 world)
		{
			List<string> touched = new List<string>();
			ZEventSystem.EventDelegate<CharacterTouchEvent> onTouch = e => touched.Add(e.Character);
			ZEventSystem.AddListener(onTouch);
			foreach (Vector3 point in new[] { world + Vector3.right * 2f, world })
			{
				Vector3 screen = camera.WorldToScreenPoint(point);
				Assert.True(Program.Play(string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", screen.x, screen.y)));
			}
			ZEventSystem.RemoveListener(onTouch);
			return touched;
		}
	}
}

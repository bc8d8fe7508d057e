using leash.game.state;
using leash.game.ui;
using Pets.Tests.Puzzle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class PostRoundTests
	{
		// The lost-round screen over a round: it shows the level's loss character and line, and closing it (back to
		// the map, not Retry) finalizes the round and asks the game for the map.
		[Fact]
		public void FailScreenClosedReturnsToTheMap()
		{
			using (PuzzleBoard board = PuzzleBoard.Start())
			{
				StandIn.RegisterPrefab("UI/TestPostGameFail", go =>
				{
					UIPostGameFail fail = go.AddComponent<UIPostGameFail>();
					fail.m_DialogType = UIDialogType.PostGameFail;
					fail.m_AnimatedButtons = new Animator[0];
					fail.m_PostAnimActivate = new GameObject[0];
					fail.m_CharacterImage = Child(go, "Character").AddComponent<Image>();
					fail.m_CharacterText = Child(go, "Line").AddComponent<TMPro.TextMeshProUGUI>();
					fail.m_LostLifeText = Child(go, "LostLife");
					fail.m_InfiniteLives = Child(go, "InfiniteLives");
					fail.m_Powerups = Child(go, "Powerups");
				});
				// The level's loss lines (the shipped scene resources list none; a prefab of the game's lists some).
				board.Level.SceneResources.m_CharacterSpriteLossText.Add("#UI_OK");
				UIPostGameFail screen;
				try
				{
					screen = Object.Instantiate(Resources.Load<GameObject>("UI/TestPostGameFail")).GetComponent<UIPostGameFail>();
					StandIn.RunFrames(2);
				}
				finally
				{
					board.Level.SceneResources.m_CharacterSpriteLossText.Remove("#UI_OK");
				}
				Assert.True(screen.m_LostLifeText.activeSelf);
				Assert.False(screen.m_InfiniteLives.activeSelf);
				Assert.Equal(leash.game.localization.PetsLocalization.Get("strings", "#UI_OK"), screen.m_CharacterText.text);

				screen.DoCloseBehavior();
				StandIn.RunFrames(30);
				Assert.Contains(board.Raised<GameRequestStateEvent>(), e => e.requestState == eStates.map);
			}
		}

		private static GameObject Child(GameObject parent, string sName)
		{
			GameObject child = new GameObject(sName);
			child.transform.SetParent(parent.transform, false);
			return child;
		}
	}
}

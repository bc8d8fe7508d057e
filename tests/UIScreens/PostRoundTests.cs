using System.Collections.Generic;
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
				UIPostGameFail screen = Object.Instantiate(Resources.Load<GameObject>("UI/TestPostGameFail")).GetComponent<UIPostGameFail>();
				StandIn.RunFrames(2);

				Assert.True(screen.m_LostLifeText.activeSelf);
				Assert.False(screen.m_InfiniteLives.activeSelf);
				string line = Assert.Single(board.Level.SceneResources.m_CharacterSpriteLossText);
				Assert.Equal(leash.game.localization.PetsLocalization.Get("strings", line), screen.m_CharacterText.text);

				screen.DoCloseBehavior();
				StandIn.RunFrames(30);
				Assert.Contains(board.Raised<GameRequestStateEvent>(), e => e.requestState == eStates.map);
			}
		}

		// The won round's screen (UIPrePostGame on the PostRoundPopup prefab that the won round queues): it counts the
		// score up to the round's, lighting a star at each star score reached, and Next sends the game back to the map.
		[Fact]
		public void WinScreenCountsTheScoreAndStarsAndNextReturnsToTheMap()
		{
			using (PuzzleBoard board = PuzzleBoard.Start("puzzle-board-score"))
			{
				StandIn.RegisterPrefab("UI/PostRoundPopup", go =>
				{
					UIPrePostGame win = go.AddComponent<UIPrePostGame>();
					win.m_DialogType = UIDialogType.PostRoundPopup;
					win.m_AnimatedButtons = new Animator[0];
					win.m_PostAnimActivate = new GameObject[0];
					win.m_CharacterImage = Child(go, "Character").AddComponent<Image>();
					win.m_scoreText = Child(go, "Score").AddComponent<leash.core.localization.ui.TMPro_LocalizedLabel>();
					win.m_StarsOff = new List<GameObject>();
					win.m_StarsOn = new List<GameObject>();
					for (int i = 0; i < 3; i++)
					{
						win.m_StarsOff.Add(Child(go, "StarOff" + i));
						win.m_StarsOn.Add(Child(go, "StarOn" + i));
					}
				});
				ObjectiveManager.TryInitialize();
				for (int i = 0; i < 20 && !board.Puzzle.roundOver; i++)
				{
					board.PlayAMatch();
				}
				// The win popup ends the win flow's stages.
				for (int i = 0; i < 30 && board.Raised<PuzzleRoundOverEvent>().Count == 0; i++)
				{
					ZEventSystem.Raise(new leash.game.winflowcontrol.WinFlowControlEndEvent());
					StandIn.RunFrames(20);
				}
				Assert.True(board.Puzzle.progressEvent.goalAchieved);

				// UIGlobal's frame shows the popup; its star and score presentation runs.
				StandIn.RunFrames(150);
				UIPrePostGame screen = Object.FindObjectOfType<UIPrePostGame>();
				Assert.Equal(UIPrePostFailCommon.eMode.success, screen.mode);
				int stars = (int)board.Puzzle.progressEvent.starLevel;
				Assert.InRange(stars, 1, 3);
				Assert.Equal(stars, screen.m_StarsOn.FindAll(star => star.activeSelf).Count);
				Assert.Equal(leash.game.localization.PetsLocalization.FormatNumber(board.Puzzle.progressEvent.score), screen.m_scoreText.text);

				screen.Next();
				StandIn.RunFrames(30);
				Assert.Contains(board.Raised<GameRequestStateEvent>(), e => e.requestState == eStates.map);
				Assert.True(screen == null);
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

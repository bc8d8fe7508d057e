using leash.game.state;
using leash.game.ui;
using Pets.Tests.Puzzle;
using UnityEngine;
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
				// The host's prefab of the screen (host/Prefabs.cs).
				UIPostGameFail screen = Object.Instantiate(Resources.Load<GameObject>("UI/PostGameFail")).GetComponent<UIPostGameFail>();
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

		// The won round's screen (UIPrePostGame on the host's PostRoundPopup prefab, which the won round queues): it counts the
		// score up to the round's, lighting a star at each star score reached, and Next sends the game back to the map.
		[Fact]
		public void WinScreenCountsTheScoreAndStarsAndNextReturnsToTheMap()
		{
			using (PuzzleBoard board = PuzzleBoard.Start("puzzle-board-score"))
			{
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

				// UIGlobal's frame shows the popup; its star and score presentation runs up to the round's.
				int stars = (int)board.Puzzle.progressEvent.starLevel;
				Assert.InRange(stars, 1, 3);
				UIPrePostGame screen = null;
				PuzzleBoard.RunUntil(() => (screen = Object.FindObjectOfType<UIPrePostGame>()) != null && stars == screen.m_StarsOn.FindAll(star => star.activeSelf).Count
					&& leash.game.localization.PetsLocalization.FormatNumber(board.Puzzle.progressEvent.score) == screen.m_scoreText.text);
				Assert.Equal(UIPrePostFailCommon.eMode.success, screen.mode);

				screen.Next();
				StandIn.RunFrames(30);
				Assert.Contains(board.Raised<GameRequestStateEvent>(), e => e.requestState == eStates.map);
				Assert.True(screen == null);
			}
		}
	}
}

using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class ObjectivesTests
	{
		[Fact]
		public void AMoveThatCollectsForTheLevelsObjectiveLowersTheCountOnTheHudsGoal()
		{
			// The collect level: set off two area clear pieces. The HUD shows the objective on its first goal slot.
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-objects-collect");
			ObjectiveManager objectives = ObjectiveManager.get;
			Objective bombs = objectives.GetActiveObjectiveByIndex(0);
			Assert.Equal(Objective.Types.AreaBomb, bombs.ObjectiveType);
			UIObjectiveHUD goal = UIGameHUD.get.m_Goals[0];
			Assert.True(goal.gameObject.activeSelf);
			Assert.False(UIGameHUD.get.m_Goals[1].gameObject.activeSelf);
			Assert.Equal("2", goal.m_Text.text);

			// An area clear piece that counts for the objective (its tracker) on e2; swapping d3 and e3 matches e2-e3-e4.
			StandIn.RegisterPrefab("Puzzle/Mods/AreaBombObjective", go =>
			{
				go.AddComponent<PuzzlePieceMod>().m_Type = PuzzlePieceMod.eTypes.Bomb;
				go.AddComponent<SPAreaClear>();
				go.AddComponent<ObjectiveTracker>().m_Type = Objective.Types.AreaBomb;
			});
			board.Lay("12341", "34123", "12341", "34113", "12341");
			board.Puzzle.GetPiece(new CRPair(4, 2)).AttachSpecialPiece(Resources.Load<GameObject>("Puzzle/Mods/AreaBombObjective"));

			board.Swipe(new CRPair(3, 3), new CRPair(4, 3));
			StandIn.RunFrames(60);

			Assert.Equal(1, bombs.Remaining);
			Assert.False(objectives.IsComplete);
			Assert.False(board.Puzzle.progressEvent.objectivesComplete);
			Assert.Equal("1", goal.m_Text.text);
			Assert.Empty(board.BoardErrors());
		}
	}
}

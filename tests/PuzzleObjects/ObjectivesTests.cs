using System;
using System.Collections.Generic;
using System.Linq;
using leash.core.localization.ui;
using Pets.Tests.Puzzle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class ObjectivesTests
	{
		// An objective's HUD item as the game HUD's prefab carries it: the icon, the count label and the check mark.
		private static UIObjectiveHUD BuildObjectiveHUD()
		{
			GameObject go = new GameObject("ObjectiveHUD");
			go.SetActive(false);
			UIObjectiveHUD hud = go.AddComponent<UIObjectiveHUD>();
			hud.m_ObjectiveIcon = new GameObject("Icon");
			hud.m_ObjectiveIcon.AddComponent<Image>();
			hud.m_ObjectiveIcon.transform.SetParent(go.transform);
			hud.m_CheckMark = new GameObject("CheckMark");
			hud.m_CheckMark.transform.SetParent(go.transform);
			GameObject label = new GameObject("Count");
			label.transform.SetParent(go.transform);
			hud.m_Text = label.AddComponent<TMPro_LocalizedLabel>();
			go.SetActive(true);
			return hud;
		}

		[Fact]
		public void TheRoundsObjectiveCountsTheScoreMadeAndTheHUDShowsWhatIsLeft()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-board-score");
			ObjectiveManager.TryInitialize();
			ObjectiveManager objectives = ObjectiveManager.get;
			Objective score = objectives.GetActiveObjectiveByIndex(0);
			Assert.Equal(Objective.Types.Score, score.ObjectiveType);
			UIObjectiveHUD hud = BuildObjectiveHUD();
			hud.Setup(score);
			Assert.Equal("300", hud.m_Text.text);

			List<UIObjectiveHUD.ObjectiveUpdateHUDEvent> heard = new List<UIObjectiveHUD.ObjectiveUpdateHUDEvent>();
			ZEventSystem.EventDelegate<UIObjectiveHUD.ObjectiveUpdateHUDEvent> listener = e => heard.Add(e);
			ZEventSystem.AddListener(listener);
			try
			{
				board.PlayAMatch();
			}
			finally
			{
				ZEventSystem.RemoveListener(listener);
			}

			int made = board.Puzzle.progressEvent.score;
			Assert.True(made > 0);
			Assert.Equal(Math.Max(0, 300 - made), score.Remaining);
			Assert.Equal(score.Remaining == 0, objectives.IsComplete);
			Assert.Equal(objectives.IsComplete, board.Puzzle.progressEvent.objectivesComplete);
			// The HUD hears the objective's count; the score objective shows its target (its resource info says so).
			Assert.NotEmpty(heard);
			Assert.All(heard, e => Assert.Equal(Objective.Types.Score, e.m_eType));
			Assert.Equal(300, heard.Last().m_nDisplay);
			Assert.Equal("300", hud.m_Text.text);
			Assert.Empty(board.BoardErrors());
		}
	}
}

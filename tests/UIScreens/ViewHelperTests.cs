using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class ViewHelperTests
	{
		// The HUD's low-moves alert (a UIPrefabHelper, UIGameHUD.m_MoveAlert): five moves or fewer left builds its
		// prefab under its marker, on the marker's layer; moves given (more than five left again) clear it.
		[Fact]
		public void TheMovesAlertIsBuiltUnderItsMarkerWhenFewMovesAreLeftAndClearedWhenMovesAreGiven()
		{
			using (PuzzleBoard board = PuzzleBoard.Start())
			{
				UIGameHUD hud = Object.FindObjectOfType<UIGameHUD>();
				StandIn.RegisterPrefab("UI/TestMovesAlert", go => new GameObject("Flash").transform.SetParent(go.transform, false));
				GameObject alert = Resources.Load<GameObject>("UI/TestMovesAlert");
				GameObject marker = new GameObject("AlertMarker");
				marker.layer = 5;
				marker.transform.SetParent(hud.transform, false);
				hud.m_MoveAlert = hud.gameObject.AddComponent<UIPrefabHelper>();
				hud.m_MoveAlert.prefabMarkers.Add(new UIPrefabMarker { m_Prefab = alert, m_Marker = marker });
				hud.enabled = true;

				// The round's moves counter down to five (it raises the moves event the HUD follows).
				board.Puzzle.movesEvent.AddMoves(5 - board.Puzzle.movesEvent.movesLeft, true);

				Assert.Equal(1, marker.transform.childCount);
				Transform built = marker.transform.GetChild(0);
				Assert.Equal(alert.name, built.name);
				Assert.Equal(5, built.Find("Flash").gameObject.layer);

				board.Puzzle.movesEvent.AddMoves(5, true);
				Assert.Equal(0, marker.transform.childCount);
			}
		}
	}
}

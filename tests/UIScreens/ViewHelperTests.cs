using System.Linq;
using Host;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class ViewHelperTests
	{
		private const string kMarker = "UIGlobal/HUDCanvas/GameHUD(Clone)/MoveAlert/Marker";

		// The HUD's low-moves alert (UIGameHUD.m_MoveAlert, a UIPrefabHelper): level 3 (a tester's start, `-startuplevel 3`)
		// has three moves, so its prefab is built under its marker from the round's start; played out, the alert is kept
		// while the out-of-moves offer shows, and cleared once it is quit (the round over, its post-round popup shown).
		[Fact]
		public void TheMovesAlertIsBuiltUnderItsMarkerWhenFewMovesAreLeftAndClearedWhenTheRoundIsOver()
		{
			TestEngine.Fresh();
			TestEngine.CommandLine("-startuplevel", "3");
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			TestEngine.RunUntil(() => introDone, 60);
			Assert.NotNull(GameObject.Find(kMarker + "/MovesAlert"));

			global::Puzzle puzzle = global::Puzzle.get;
			for (int i = 0; i < 10 && puzzle.movesEvent.movesLeft > 0; i++)
			{
				MatchThree.CBoardAnalyzer.CPotentialMatch move = puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0);
				Vector2 from = Program.ScreenOf(puzzle, move.m_crFrom);
				Vector2 to = Program.ScreenOf(puzzle, move.m_crTo);
				Assert.True(Program.Play(string.Format("drag {0} {1} {2} {3}", from.x, from.y, to.x, to.y)));
				Assert.True(Program.Play("wait 200"));
			}
			StoreGame.WaitForButton("UIGlobal/DialogParent/OutOfMoves(Clone)/PlayOn");
			Assert.Equal(1, GameObject.Find(kMarker).transform.childCount);	// still shown with the offer

			StoreGame.Press("UIGlobal/DialogParent/OutOfMoves(Clone)/Quit");
			StoreGame.WaitForButton("UIGlobal/DialogParent/PostGameFail(Clone)/Retry");
			Assert.Equal(0, GameObject.Find(kMarker).transform.childCount);
		}
	}
}

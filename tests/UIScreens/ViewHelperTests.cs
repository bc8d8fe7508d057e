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
			StoreGame.StartTheRound(3);
			Assert.NotNull(GameObject.Find(kMarker + "/MovesAlert"));

			StoreGame.PlayMatches(() => global::Puzzle.get.movesEvent.movesLeft == 0, 10);
			StoreGame.WaitForButton("UIGlobal/DialogParent/OutOfMoves(Clone)/PlayOn");
			Assert.Equal(1, GameObject.Find(kMarker).transform.childCount);	// still shown with the offer

			StoreGame.Press("UIGlobal/DialogParent/OutOfMoves(Clone)/Quit");
			StoreGame.WaitForButton("UIGlobal/DialogParent/PostGameFail(Clone)/Retry");
			Assert.Equal(0, GameObject.Find(kMarker).transform.childCount);
		}
	}
}

using Host;
using leash.core.subsystems;
using leash.game;
using leash.game.progress;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class QuestPopupTests
	{
		private const string kGate = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNodeViral(Clone)";
		private const string kPopup = "UIGlobal/DialogParent/ViralPopup(Clone)";
		private const string kRecipe = kPopup + "/Quests/Slot0/QuestRecipe(Clone)";

		// A tester's start at level 14 (the chapter's levels won, its gate closed): the gate's node opens its popup, whose
		// quest pane (UIPrePostQuest) shows the chapter's quest revealed and not done; its Quest opens the quest level's
		// pre-round popup, whose Play plays Quest_001; quitting it returns to the map, the quest still not done.
		[Fact]
		public void TheGatesQuestPaneShowsItsQuestAndItsQuestButtonPlaysTheQuestLevel()
		{
			MapChestTests.StartOnTheMap(14);
			StoreGame.Press(kGate);
			StoreGame.WaitForButton(kPopup + "/Incomplete/Quest");
			Assert.Equal("The Gate Is Closed", StoreGame.Text(kPopup + "/Title"));
			Assert.True(StoreGame.Shows(kRecipe + "/Icon"));	// revealed
			Assert.False(StoreGame.Shows(kRecipe + "/Lock"));
			Assert.False(StoreGame.Shows(kRecipe + "/Completed"));
			Assert.False(StoreGame.Shows(kPopup + "/Quests/Success"));

			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			StoreGame.Press(kPopup + "/Incomplete/Quest");
			StoreGame.Press("UIGlobal/StackedDialogParent/PreRoundPopup(Clone)/Play");
			TestEngine.RunUntil(() => introDone);
			LevelRuntime level = GameSystems.Get<IGameManager>().SelectedLevelRuntime;
			Assert.True(level.IsChallengeLevel);
			Assert.Equal("Quest_001", level.Tuning.LevelReference.AssetName);

			StoreGame.Press("UIGlobal/HUDCanvas/GameHUD(Clone)/Pause");
			StoreGame.Press("UIGlobal/DialogParent/PauseMenu(Clone)/Quit");
			StoreGame.Press("UIGlobal/DialogParent/PauseQuitConfirm(Clone)/Quit");
			StoreGame.Press(kGate);
			StoreGame.WaitForButton(kPopup + "/Incomplete/Quest");
			Assert.False(StoreGame.Shows(kRecipe + "/Completed"));
		}
	}
}

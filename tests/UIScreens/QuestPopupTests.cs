using leash.core.subsystems;
using leash.game;
using leash.game.progress;
using leash.game.state;
using Pets.Tests.Store;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class QuestPopupTests
	{
		private const string kGate = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNodeViral(Clone)";
		private const string kPopup = "UIGlobal/DialogParent/ViralPopup(Clone)";
		private const string kRecipe = kPopup + "/Quests/Slot0/QuestRecipe(Clone)";
		private const string kUnlock = "UIGlobal/DialogParent/CharacterUnlock(Clone)";
		private const string kLevel14 = "pfr_map(Clone)/MapZone_DogParkLarge(Clone)/Offset/Nodes/MapNode(Clone)";

		// A tester's start at level 14 (the chapter's levels won, its gate closed): the gate's node opens its popup, whose
		// quest pane (UIPrePostQuest) shows the chapter's quest revealed and not done; its Quest opens the quest level's
		// pre-round popup, whose Play plays Quest_001; quitting it returns to the map, the quest still not done.
		[Fact]
		public void TheGatesQuestPaneShowsItsQuestAndItsQuestButtonPlaysTheQuestLevel()
		{
			UserGame.StartOnTheMap(UserGame.HasPlayedFetch, 14);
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

			StoreGame.QuitTheRound();
			StoreGame.Press(kGate);
			StoreGame.WaitForButton(kPopup + "/Incomplete/Quest");
			Assert.False(StoreGame.Shows(kRecipe + "/Completed"));
		}

		// The quest level won (drags of the matches its board offers) from the same start: the won round queues the gate's
		// popup, open (Next), whose quest pane in its success mode shows the quest done and just done and, every quest
		// done, its Success label (no UnlockNow, no timer); the chapter's gate is passed. Next returns to the map, which
		// now holds the Big Dog Park: level 14, which the data says introduces Chloe, unlocks with her unlock dialog (OK
		// closes it), then the open gate's popup shows again; its Next closes it, and level 14's node plays.
		[Fact]
		public void WinningTheQuestLevelShowsItsSuccessAndOpensTheGateToLevelFourteenWithChloesUnlockDialog()
		{
			UserGame.StartOnTheMap(UserGame.HasPlayedFetch, 14);
			StoreGame.Press(kGate);
			Assert.False(StoreGame.Shows(kLevel14));
			string started = null;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => started = e.type == PuzzlePresentationEvent.types.IntroComplete ? GameSystems.Get<IGameManager>().SelectedLevelRuntime.Tuning.LevelReference.AssetName : started);
			StoreGame.Press(kPopup + "/Incomplete/Quest");
			StoreGame.Press("UIGlobal/StackedDialogParent/PreRoundPopup(Clone)/Play");
			TestEngine.RunUntil(() => started == "Quest_001");
			global::Puzzle puzzle = global::Puzzle.get;
			StoreGame.PlayMatches(() => puzzle.roundOver, 30);
			StoreGame.WaitForButton(kPopup + "/Completed/Next");
			Assert.True(puzzle.progressEvent.goalAchieved);
			Assert.Equal("The Gate Is Open", StoreGame.Text(kPopup + "/Title"));
			Assert.True(StoreGame.Shows(kRecipe + "/Completed"));
			Assert.True(StoreGame.Shows(kRecipe + "/CompletedPres"));	// just done
			Assert.True(StoreGame.Shows(kPopup + "/Quests/Success"));
			Assert.False(StoreGame.Shows(kPopup + "/Quests/UnlockNow"));
			Assert.False(StoreGame.Shows(kPopup + "/Quests/Timer"));
			Assert.True(GameSystems.Get<IPlayerProgress>().Chapters[0].GatePassed);

			StoreGame.Press(kPopup + "/Completed/Next");
			TestEngine.RunUntil(() => GameSystems.Get<IGameManager>().gameState == eStates.map);
			StoreGame.WaitForButton(kUnlock + "/OK");
			Assert.Equal("Chloe", StoreGame.Text(kUnlock + "/Name"));
			StoreGame.Press(kUnlock + "/OK");
			StoreGame.Press(kPopup + "/Completed/Next");
			TestEngine.RunUntil(() => GameObject.Find(kPopup) == null);
			StoreGame.Press(kLevel14);
			StoreGame.Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
			TestEngine.RunUntil(() => started == "Level_014");
		}
	}
}

using System.Linq;
using Host;
using leash.core.subsystems;
using leash.game;
using leash.game.progress;
using leash.game.state;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class OrangeThroneRoundTests
	{
		// Past its required level, the player enters the Orange Throne's map from the HUD's event button, closes its intro
		// (back), plays its first level (served by the server at /pets/ot/1) from its node and quits it through the pause
		// menu: the round is the event's (its carrots on the HUD), and the quit, a loss, returns to the event's map.
		[Fact]
		public void AnOrangeThroneLevelIsPlayedFromItsNodeAndTheQuitReturnsToTheEventsMap()
		{
			string node = "pfr_OrangeThroneMap(Clone)/Nodes/MapNode(Clone)";
			StoreGame.ToTheMap();
			StoreGame.Press("UIGlobal/HUDCanvas/MapHUD(Clone)/EventButton");
			TestEngine.RunUntil(() => Object.FindObjectOfType<UITutorialDialog>() != null);	// the event's intro
			Assert.True(Program.Play("wait 10"));
			Assert.True(Program.Play("back"));
			TestEngine.RunUntil(() => Object.FindObjectOfType<UITutorialDialog>() == null);
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			StoreGame.Press(node);
			StoreGame.Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
			TestEngine.RunUntil(() => introDone);
			IOrangeThroneSystem ot = GameSystems.Get<IOrangeThroneSystem>();
			Assert.True(GameSystems.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel);
			Assert.Equal("0", StoreGame.Text("UIGlobal/HUDCanvas/GameHUD(Clone)/Carrots/Count"));

			StoreGame.QuitTheRound();

			TestEngine.RunUntil(() => GameObject.Find("pfr_puzzle(Clone)") == null && GameObject.Find("pfr_OrangeThroneMap(Clone)") != null);
			TestEngine.RunUntil(() => Program.ActiveButtons().Count(b => Program.PathOf(b.transform) == node) == 2);
			Assert.Equal(eStates.OrangeThroneMap, GameSystems.Get<IGameManager>().gameState);
			Assert.Equal(MapEntryType.OnLose, ot.CurrentMapEntryType);
			Assert.Equal(0, ot.LastPlayedLevelIndex);
		}
	}
}

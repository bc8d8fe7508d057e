using System.Collections.Generic;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game;
using leash.game.powerups;
using leash.game.progress;
using leash.game.puzzleflow;
using leash.game.state;
using leash.game.ui;
using leash.core.shutdown;
using Pets.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class PreRoundTests
	{
		// The pre-round powerup panel (its prefab: button slots and the button prefab) builds one button per pregame
		// powerup of the game manager's inventory, shows its count and state, and hides the unused slots. Locked below
		// its unlock level; once reached, a player who has none buys it with coins through the powerup offer dialog.
		[Fact]
		public void PanelBuildsAButtonPerPregamePowerupAndOneWithNoneLeftIsBoughtWithCoins()
		{
			Pets.Tests.Iap.IapGame.Start(null, null, typeof(IGameManager), typeof(IPlayerProgress), typeof(IPowerupDefinitionManager));
			Pets.Tests.Iap.IapGame.Server.SetWalletBalance(Pets.Tests.Iap.IapGame.UserId, 100);
			Pets.Tests.User.UserGame.App("CoinPurchaseProducts");
			// The inventory as the game manager loads it once the first config is in (no powerups saved yet).
			GameSystems.Get<IGameManager>().powerupInventory.Load(null, UserDataStore.Local);
			StandIn.RegisterPrefab("UI/TestPregameButton", go =>
			{
				PreGamePowerupButton button = go.AddComponent<PreGamePowerupButton>();
				button.m_Sprite = Child(go, "Sprite").AddComponent<Image>();
				button.m_InventoryCount = Child(go, "Count").AddComponent<TMPro_LocalizedLabel>();
				button.m_Highlight = Child(go, "Highlight");
				button.m_ObjectsToEnable = new List<PreGamePowerupButton.EnableByState>();
				foreach (PreGamePowerupButton.State state in new[] { PreGamePowerupButton.State.locked, PreGamePowerupButton.State.usable, PreGamePowerupButton.State.purchaseable, PreGamePowerupButton.State.selected })
				{
					button.m_ObjectsToEnable.Add(new PreGamePowerupButton.EnableByState { state = state, m_ToEnable = new List<GameObject> { Child(go, state.ToString()) } });
				}
			});
			StandIn.RegisterPrefab("UI/TestPregamePanel", go =>
			{
				PreGamePowerupPanel panel = go.AddComponent<PreGamePowerupPanel>();
				panel.m_ButtonPrefab = Resources.Load<GameObject>("UI/TestPregameButton");
				panel.m_ButtonParents = new List<GameObject> { Child(go, "Slot0"), Child(go, "Slot1"), Child(go, "Slot2"), Child(go, "Slot3") };
			});
			GameObject panelObject = Object.Instantiate(Resources.Load<GameObject>("UI/TestPregamePanel"));
			StandIn.RunFrames(2);

			PreGamePowerupButton[] buttons = panelObject.GetComponentsInChildren<PreGamePowerupButton>(true);
			Assert.Equal(3, buttons.Length);	// the line clear, the bomb and the colour bomb
			PreGamePowerupButton button = buttons[0];
			Assert.True(panelObject.transform.Find("Slot2").gameObject.activeSelf);
			Assert.False(panelObject.transform.Find("Slot3").gameObject.activeSelf);
			Assert.Equal("0", button.m_InventoryCount.text);
			// The player (level 1) is below the pregame powerup's unlock level: the button shows it locked.
			Assert.True(button.transform.Find("locked").gameObject.activeSelf);
			Assert.False(button.transform.Find("usable").gameObject.activeSelf);
			button.OnPregamePowerupButtonClick();
			Assert.Empty(PreGamePowerupPanel.m_SelectedPowerups);
			Assert.False(UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());

			// Once unlocked (its unlock level lowered to the player's: the shipped chapter has three levels), the next
			// pre-round panel offers it for coins: pressing it opens the offer, whose confirmation spends the coins and
			// adds the product's three to the inventory.
			PowerupInventoryItem lineclear = GameSystems.Get<IGameManager>().powerupInventory.getInv("#Powerup_Pregame_Lineclear");
			lineclear.getPowerup.m_PreGameUnlockLevel = 1;
			Object.Destroy(panelObject);
			panelObject = Object.Instantiate(Resources.Load<GameObject>("UI/TestPregamePanel"));
			StandIn.RunFrames(2);
			button = panelObject.GetComponentInChildren<PreGamePowerupButton>();
			Assert.True(button.transform.Find("purchaseable").gameObject.activeSelf);
			button.OnPregamePowerupButtonClick();
			StandIn.RunFrames(1);
			leash.game.ui.powerup.UIPowerupConfirmDialog offer = Object.FindObjectOfType<leash.game.ui.powerup.UIPowerupConfirmDialog>();
			Assert.True(UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.PowerupConfirm));
			offer.ConfirmBuyPowerup();
			Pets.Tests.User.UserGame.RunUntil(() => lineclear.available == 3);

			Assert.Equal(25, Pets.Tests.Iap.IapGame.Server.WalletBalance(Pets.Tests.Iap.IapGame.UserId));
			Pets.Tests.User.UserGame.RunUntil(() => offer == null);
		}

		// The pre-round popup the map queues for the chosen level (UIPrePostGame on the PreRoundPopup prefab): it lights
		// the stars the level was won with, shows its objective's icon and its target score (the first star's), and
		// Play asks the game for the puzzle and closes the popups.
		[Fact]
		public void PreRoundPopupShowsTheLevelsStarsObjectiveAndTargetAndPlayStartsThePuzzle()
		{
			UIGlobal global = UIRig.Start(typeof(IGameManager), typeof(IPlayerProgress), typeof(IPlayerLives), typeof(IPuzzleFlowManager), typeof(IShutdownHook), typeof(IPlayerProgressPostDLCInitialization));
			UIRig.Record<GameRequestStateEvent>();
			GameSystems.Get<IGameManager>().powerupInventory.Load(null, UserDataStore.Local);
			StandIn.RegisterPrefab("UI/PreRoundPopup", go =>
			{
				UIPrePostGame popup = go.AddComponent<UIPrePostGame>();
				popup.m_DialogType = UIDialogType.PreRoundPopup;
				popup.m_AnimatedButtons = new Animator[0];
				popup.m_PostAnimActivate = new GameObject[0];
				popup.m_CharacterImage = Child(go, "Character").AddComponent<Image>();
				popup.m_StarsOff = new List<GameObject>();
				popup.m_StarsOn = new List<GameObject>();
				for (int i = 0; i < 3; i++)
				{
					popup.m_StarsOff.Add(Child(go, "StarOff" + i));
					popup.m_StarsOn.Add(Child(go, "StarOn" + i));
				}
				popup.m_ObjectiveIcons = new[] { Child(go, "Objective0").AddComponent<Image>(), Child(go, "Objective1").AddComponent<Image>() };
				UIConnector target = Child(go, "ScoreTarget").AddComponent<UIConnector>();
				target.m_Component = target.gameObject.AddComponent<Text>();
				target.m_ProcessType = UIConnector.eProcesses.ScoreTargetLabel;
			});
			new GameObject("FriendFlix").AddComponent<zFriendFlixUser>();
			Pets.Tests.User.UserGame.App("AdManager");
			UIManager map = new GameObject("Map").AddComponent<UIManager>();
			LevelRuntime level = GameSystems.Get<IPlayerProgress>().GetFurthestUnlockedLevel();
			level.Stars = 2;	// a level the player won with two stars

			// The way onto the map: the state change's screen wipe (in place of the start's splash), which the map's stage
			// set dismisses once loaded; the popups wait for it to fade out under the frame loop.
			ZEventSystem.Raise(new DisplayScreenWipe(() => ZEventSystem.Raise(new DismissScreenWipe()), false));
			map.GoLevel(level, false);
			Pets.Tests.User.UserGame.RunUntil(() => !global.inWipe);
			StandIn.RunFrames(3);

			UIPrePostGame popup = UIRig.DialogParent.GetComponentInChildren<UIPrePostGame>();
			Assert.Equal(UIPrePostFailCommon.eMode.pregame, popup.mode);
			Assert.Equal(new[] { true, true, false }, popup.m_StarsOn.ConvertAll(star => star.activeSelf));
			Assert.Equal(new[] { false, false, true }, popup.m_StarsOff.ConvertAll(star => star.activeSelf));
			Assert.True(popup.m_ObjectiveIcons[0].gameObject.activeSelf);
			Assert.False(popup.m_ObjectiveIcons[1].gameObject.activeSelf);
			Assert.Equal(leash.game.localization.PetsLocalization.FormatNumber(level.Metadata.StarScores[0]), popup.transform.Find("ScoreTarget").GetComponent<Text>().text);

			popup.PlayGame();
			StandIn.RunFrames(1);
			GameRequestStateEvent request = Assert.IsType<GameRequestStateEvent>(Assert.Single(UIRig.Raised));
			Assert.Equal(eStates.puzzle, request.requestState);
			Assert.True(popup == null);
			Assert.False(UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
		}

		// A new player's map tutorial keeps level 1's pre-round popup (its Close does nothing); a press on a node under it
		// opens nothing more, so its Play starts the round (the popup that press left queued held the state change's wipe).
		[Fact]
		public void ANodePressedUnderThePreRoundPopupLeavesNothingQueuedAndPlayStartsTheRound()
		{
			const string kNode = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";
			Pets.Tests.User.UserGame.StartOnTheMap();
			TestEngine.RunUntil(() => GameSystems.Get<IUIGlobal>().isInFTUE());
			Pets.Tests.Store.StoreGame.Press(kNode);
			Pets.Tests.Store.StoreGame.Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Close");
			Pets.Tests.Store.StoreGame.Press(kNode);
			Pets.Tests.Store.StoreGame.Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
			Pets.Tests.Store.StoreGame.WaitForButton("UIGlobal/HUDCanvas/GameHUD(Clone)/Pause");
		}

		private static GameObject Child(GameObject parent, string sName)
		{
			GameObject child = new GameObject(sName);
			child.transform.SetParent(parent.transform, false);
			return child;
		}
	}
}

using System.Collections.Generic;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game;
using leash.game.powerups;
using leash.game.progress;
using Pets.Tests.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class PreRoundTests
	{
		// The pre-round powerup panel (its prefab: button slots and the button prefab) builds one button per pregame
		// powerup of the game manager's inventory, shows its count and state, and hides the unused slots.
		[Fact]
		public void PanelBuildsAButtonPerPregamePowerup()
		{
			UIRig.Start(typeof(IGameManager), typeof(IPlayerProgress), typeof(IPowerupDefinitionManager));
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
			PreGamePowerupButton button = Assert.Single(buttons);
			Assert.True(panelObject.transform.Find("Slot0").gameObject.activeSelf);
			Assert.False(panelObject.transform.Find("Slot1").gameObject.activeSelf);
			Assert.Equal("0", button.m_InventoryCount.text);
			// The player (level 1) is below the pregame powerup's unlock level: the button shows it locked.
			Assert.True(button.transform.Find("locked").gameObject.activeSelf);
			Assert.False(button.transform.Find("usable").gameObject.activeSelf);
			button.OnPregamePowerupButtonClick();
			Assert.Empty(PreGamePowerupPanel.m_SelectedPowerups);
		}

		private static GameObject Child(GameObject parent, string sName)
		{
			GameObject child = new GameObject(sName);
			child.transform.SetParent(parent.transform, false);
			return child;
		}
	}
}

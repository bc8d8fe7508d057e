using leash.core.debugmenu;
using leash.core.localization.ui;
using leash.core.subsystems;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 9: the debug menu: DebugMenuManager over DebugMenu, and the debug menu screen that lists and runs its items.
	public class DebugMenuTests
	{
		[Fact]
		public void TheDebugMenuScreenListsFoldersAndRunsTheItemsTheManagerAdds()
		{
			UIRig.Start(typeof(IDebugMenuManager));
			IDebugMenuManager menu = GameSystems.Get<IDebugMenuManager>();
			bool? bInfiniteLives = null;
			int nCoinPresses = 0;
			menu.AddBool("Cheats/Infinite Lives", false, b => bInfiniteLives = b);
			DebugMenu.AddAction("Cheats/Add Coins", n => nCoinPresses++);
			RegisterScreen();

			debugmenuscreen screen = Object.Instantiate(Resources.Load<GameObject>("Debug/Screen")).GetComponent<debugmenuscreen>();
			StandIn.RunFrames(1);
			Option<debugmenusubdirbutton>(screen, "Cheats").OnClick();
			StandIn.RunFrames(1);

			Assert.Contains("Cheats", screen.dirLabel.text);
			Assert.NotNull(Option<debugmenusubdirbutton>(screen, "../"));
			debugmenucheckbox checkbox = Option<debugmenucheckbox>(screen, "Infinite Lives");
			Assert.False(checkbox.toggle.GetState());
			checkbox.OnCheckBoxClicked();
			Assert.True(bInfiniteLives);
			Assert.True(menu.GetBool("Cheats/Infinite Lives", false));
			Option<debugmenuaction>(screen, "Add Coins").OnButtonPressed();
			Assert.Equal(1, nCoinPresses);
		}

		[Fact]
		public void AnItemOfAnotherTypeOrNoItemAnswersTheDefault()
		{
			UIRig.Start(typeof(IDebugMenuManager));
			IDebugMenuManager menu = GameSystems.Get<IDebugMenuManager>();
			menu.AddString("Server/Host", "127.0.0.1");

			Assert.Equal("127.0.0.1", menu.GetString("Server/Host"));
			Assert.True(menu.GetBool("Server/Host", true));
			Assert.Equal("none", menu.GetString("Server/Port", "none"));
			DebugMenu.RemoveStartsWith("Server/");
			Assert.Equal("gone", menu.GetString("Server/Host", "gone"));
		}

		private static T Option<T>(debugmenuscreen screen, string sName) where T : debugmenucomponent
		{
			foreach (T option in screen.OptionList.GetComponentsInChildren<T>())
			{
				if (option.NameString == sName)
				{
					return option;
				}
			}
			return null;
		}

		// The debug menu prefab and its option prefabs.
		private static void RegisterScreen()
		{
			StandIn.RegisterPrefab("Debug/SubDir", go =>
			{
				debugmenusubdirbutton option = go.AddComponent<debugmenusubdirbutton>();
				option.NameLabel = Label(go);
				option.changeDirButton = Child(go, "Button").AddComponent<Button>();
			});
			StandIn.RegisterPrefab("Debug/Checkbox", go =>
			{
				debugmenucheckbox option = go.AddComponent<debugmenucheckbox>();
				option.NameLabel = Label(go);
				GameObject toggle = Child(go, "Toggle");
				toggle.AddComponent<Button>();
				option.toggle = toggle.AddComponent<ToggleElement>();
				option.toggle.go = Child(toggle, "Check");
			});
			StandIn.RegisterPrefab("Debug/Action", go => go.AddComponent<debugmenuaction>().NameLabel = Label(go));
			StandIn.RegisterPrefab("Debug/Screen", go =>
			{
				debugmenuscreen screen = go.AddComponent<debugmenuscreen>();
				screen.subDirPrefab = Resources.Load<GameObject>("Debug/SubDir");
				screen.checkboxPrefab = Resources.Load<GameObject>("Debug/Checkbox");
				screen.actionButtonPrefab = Resources.Load<GameObject>("Debug/Action");
				screen.OptionList = Child(go, "Options");
				screen.dirLabel = Label(go);
			});
		}

		private static GameObject Child(GameObject parent, string sName)
		{
			GameObject child = new GameObject(sName);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		private static TMPro_LocalizedLabel Label(GameObject parent)
		{
			return Child(parent, "Label").AddComponent<TMPro_LocalizedLabel>();
		}
	}
}

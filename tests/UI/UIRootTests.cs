using System.Collections.Generic;
using leash.core.debug;
using leash.core.subsystems;
using leash.game.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 1: the UI root, UIGlobal, as GameStartup's container starts it.
	public class UIRootTests
	{
		[Fact]
		public void UIGlobalStartsFromTheContainerWithTheSplashTheDebugHudAndItsDebugOptions()
		{
			UIGlobal global = UIRig.Start();

			Assert.Same(global, GameSystems.Get<IUIGlobal>());
			Assert.Same(UIPopupManager.Instance, global.VisiblePopupManager);
			Assert.True(global.HasInitialSplashScreen);
			Assert.True(global.isModalDialogActive());
			Transform hud = global.HUDCanvas.transform;
			Assert.Equal(1, hud.childCount);
			Assert.False(hud.GetChild(0).gameObject.activeSelf);

			List<DebugMenuItem> items = new List<DebugMenuItem>();
			Dictionary<string, string> folders = new Dictionary<string, string>();
			DebugMenu.GetDebugMenuItems("Dialogs", ref items, ref folders);
			Assert.Equal("Dialogs/Show Connection Failed Dialog", Assert.Single(items).Key);
		}

		[Fact]
		public void TheBackKeyClosesTheTopPopupOrElsePressesTheRootsBackButton()
		{
			UIRig.Start();
			UIRig.Record<UIMessageEvent>();
			UIRig.Record<UIDialogClosedEvent>();

			UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.HelpCenter);
			StandIn.RunFrames(1);
			Input.StandInKey(KeyCode.Escape, true);
			StandIn.RunFrames(1);
			UIRig.EndParentAnimation(false);
			Assert.IsType<UIDialogClosedEvent>(Assert.Single(UIRig.Raised));
			Assert.False(UIPopupManager.Instance.IsPopupShowing());

			UIRig.Raised.Clear();
			Input.StandInKey(KeyCode.Escape, false);
			StandIn.RunFrames(1);
			Input.StandInKey(KeyCode.Escape, true);
			StandIn.RunFrames(1);
			Assert.Equal("backbutton", Assert.IsType<UIMessageEvent>(Assert.Single(UIRig.Raised)).command);
		}

		[Fact]
		public void ADialogTypeOutsideTheTableOpensNothing()
		{
			UIRig.Start();

			Assert.True(UIPopupManager.Instance.DoesPopupExist(UIDialogType.OKPopup));
			Assert.False(UIPopupManager.Instance.DoesPopupExist(UIDialogType.AppLoadError));
			Assert.Null(UIPopupManager.Instance.CreateAndQueuePopup(UIDialogType.AppLoadError));
			Assert.False(UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
		}
	}
}

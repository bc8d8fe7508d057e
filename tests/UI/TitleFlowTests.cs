using leash.game.state;
using leash.game.ui;
using leash.game;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 8: the title screen: its age gate on the loading screen, then Play asks for the map.
	public class TitleFlowTests
	{
		[Fact]
		public void TheTitleAsksANewPlayersAgeAboveTheLoadingScreenThenPlayGoesToTheMap()
		{
			UIGlobal global = UIRig.Start(typeof(IGameManager));
			UIRig.Record<GameRequestStateEvent>();
			GameObject title = new GameObject("Title");
			title.SetActive(false);
			Title titleScript = title.AddComponent<Title>();
			Title.ui ui = new Title.ui();
			ui.m_LoginNew = new GameObject("LoginButtons");
			UIRig.Set(titleScript, "m_UI", ui);
			title.SetActive(true);
			StandIn.RunFrames(2);

			Assert.Equal("ChildRoot", GameObject.Find("LoginButtons(Clone)").transform.parent.name);
			Assert.NotSame(UIPopupManager.Instance, global.VisiblePopupManager);
			UICoppaPopup coppa = Object.FindObjectOfType<UICoppaPopup>();
			Assert.Equal("AboveLoadingScreenParent", coppa.transform.parent.name);
			coppa.OnSliderChange(9f);
			coppa.OnAccept();
			UIRig.EndParentAnimation(false, "AboveLoadingScreenParent");

			// A player who has had the login promotion's coins (its receipt kept on the device): Play goes straight on.
			Pets.Tests.Store.StoreGame.HadTheLoginPromotion();
			ZEventSystem.Raise(new UIMessageEvent("play"));
			Assert.Equal(eStates.map, Assert.IsType<GameRequestStateEvent>(Assert.Single(UIRig.Raised)).requestState);
		}
	}
}

using leash.core.subsystems;
using leash.game;
using leash.game.progress;
using leash.game.puzzleflow;
using leash.game.state;
using leash.game.ui;
using leash.game.usermanager;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UI
{
	// Job 5: the map's UI manager, UIManager, turning the map's button messages into states and popups.
	public class MapUITests
	{
		[Fact]
		public void PlayClosesTheModalsAndPopupsAndAsksForThePuzzleState()
		{
			UIGlobal global = UIRig.Start(typeof(IUserManager));
			UIRig.Record<GameRequestStateEvent>();
			new GameObject("Map").AddComponent<UIManager>();
			Assert.True(global.isModalDialogActive());

			ZEventSystem.Raise(new UIMessageEvent("play"));

			GameRequestStateEvent request = Assert.IsType<GameRequestStateEvent>(Assert.Single(UIRig.Raised));
			Assert.Equal(eStates.puzzle, request.requestState);
			Assert.Equal(eStates.map, request.fallback);
			Assert.False(global.isModalDialogActive());
		}

		[Fact]
		public void GoLevelSelectsTheLevelAndOpensItsPreRoundPopupOnceNoModalIsUp()
		{
			UIGlobal global = UIRig.Start(typeof(IGameManager), typeof(IPlayerProgress), typeof(IPlayerLives), typeof(IPuzzleFlowManager));
			new GameObject("FriendFlix").AddComponent<zFriendFlixUser>();
			UIManager map = new GameObject("Map").AddComponent<UIManager>();
			LevelRuntime level = GameSystems.Get<IPlayerProgress>().GetFurthestUnlockedLevel();

			map.GoLevel(level, false);
			Assert.Same(level, GameSystems.Get<IGameManager>().SelectedLevelRuntime);
			StandIn.RunFrames(1);
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PreRoundPopup));

			global.wipeDoneCallback();
			StandIn.RunFrames(1);
			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PreRoundPopup));
			Assert.Null(map.goLevelProcess);
		}

		[Fact]
		public void TheHeartsButtonOpensTheNoMoreLivesPopupOnlyWhileTheHudIsClickable()
		{
			UIGlobal global = UIRig.Start(typeof(IUserManager));
			new GameObject("Map").AddComponent<UIManager>();

			global.SetHudIsClickable(false);
			ZEventSystem.Raise(new UIMessageEvent("heartsclicked"));
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.NoMoreLivesPopup));

			global.SetHudIsClickable(true);
			ZEventSystem.Raise(new UIMessageEvent("heartsclicked"));
			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.NoMoreLivesPopup));
		}
	}
}

using leash.core.config;
using leash.core.shutdown;
using leash.core.subsystems;
using leash.game;
using leash.game.progress;
using leash.game.ui;
using Pets.Tests.UI;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.UIScreens
{
	public class CreditTests
	{
		// The credit UI manager from GameStartup's container surfaces an unclaimed credit when the map is entered:
		// the credit is marked being claimed and its confirmation dialog is queued.
		[Fact]
		public void EnteringTheMapSurfacesAnUnclaimedCredit()
		{
			UIRig.Start(typeof(ICreditUIManager), typeof(IGameConfigManager), typeof(IShutdownHook), typeof(IGameManager), typeof(IPlayerProgress));
			StandIn.RegisterPrefab("UI/TestCreditConfirm", go =>
			{
				UICreditConfirmation dialog = go.AddComponent<UICreditConfirmation>();
				dialog.m_DialogType = UIDialogType.CreditConfirm;
				dialog.m_AnimatedButtons = new Animator[0];
				dialog.m_PostAnimActivate = new GameObject[0];
			});
			// The credit dialog's entry of UIGlobal's table (the UI rig's table has none).
			System.Collections.Generic.Dictionary<UIDialogType, string> popups = (System.Collections.Generic.Dictionary<UIDialogType, string>)typeof(UIPopupManager)
				.GetField("m_PopupReferences", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(UIPopupManager.Instance);
			popups[UIDialogType.CreditConfirm] = "Assets/Resources/UI/TestCreditConfirm.prefab";
			new GameObject("FriendFlix").AddComponent<zFriendFlixUser>();
			zCrazyKitchenCredits credits = UserGame.Instance<zCrazyKitchenCredits>();
			UserGame.RunUntil(() => credits.credits != null);
			zCrazyKitchenCredits.Credit credit = new zCrazyKitchenCredits.Credit("life", 2, "A gift");
			credits.credits.Add(credit);

			ZEventSystem.Raise(new EnterMapEvent());

			Assert.True(credit.IsBeingClaimed);
			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.CreditConfirm));
		}
	}
}

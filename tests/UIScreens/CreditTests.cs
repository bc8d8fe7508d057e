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
		// the credit is marked being claimed and its confirmation dialog (UICreditConfirmation) shows; its Claim button
		// accepts the credit and gives the gift (two lives to a player who has lost some).
		[Fact]
		public void EnteringTheMapSurfacesAnUnclaimedCreditAndClaimGivesIt()
		{
			UIRig.Start(typeof(ICreditUIManager), typeof(IGameConfigManager), typeof(IShutdownHook), typeof(IGameManager), typeof(IPlayerProgress), typeof(IPlayerLives));
			new GameObject("FriendFlix").AddComponent<zFriendFlixUser>();
			zCrazyKitchenCredits credits = UserGame.Instance<zCrazyKitchenCredits>();
			UserGame.RunUntil(() => credits.credits != null);
			zCrazyKitchenCredits.Credit credit = new zCrazyKitchenCredits.Credit("life", 2, "A gift");
			credits.credits.Add(credit);
			IPlayerLives lives = GameSystems.Get<IPlayerLives>();
			lives.LostLife();
			lives.LostLife();
			int before = lives.lives;

			ZEventSystem.Raise(new EnterMapEvent());
			Assert.True(credit.IsBeingClaimed);
			StandIn.RunFrames(1);
			UICreditConfirmation dialog = UIRig.DialogParent.GetComponentInChildren<UICreditConfirmation>();
			Assert.True(UIPopupManager.Instance.IsDialogTypeShowing(UIDialogType.CreditConfirm));

			Assert.True(Host.Program.Play("press " + Host.Program.PathOf(dialog.transform.Find("Claim"))));

			Assert.Equal(before + 2, lives.lives);
			Assert.DoesNotContain(credit, credits.credits);
		}
	}
}

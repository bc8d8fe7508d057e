using Host;
using leash.core.subsystems;
using leash.game.progress;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Store
{
	public class VideoAdTests
	{
		private const string kVideoAd = "UIGlobal/HUDCanvas/MapHUD(Clone)/VideoAd";
		private const string kConfirm = "UIGlobal/DialogParent/ConfirmationDialog(Clone)";

		// A player past level 15 (a tester's start, `-startuplevel 16`, its round quit: a life lost) may watch a video for a
		// life: the map HUD's video button shows (the game does not ask whether a video is filled). Pressed and accepted,
		// the ad service has no video (it said so once it started): nothing plays, no life or coin is given, and the map goes on.
		[Fact]
		public void TheVideoAdButtonOffersALifeAndAcceptedItPlaysNothingAndGivesNothing()
		{
			StoreGame.StartTheRound(16);
			Pets.Tests.User.UserGame.HasPlayedFetch();
			StoreGame.QuitTheRound();
			StoreGame.Press("UIGlobal/DialogParent/CreditConfirm(Clone)/Claim");	// the login promotion's, on the first map visit
			StoreGame.ClaimMaxsPrize();
			IPlayerLives lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
			int livesBefore = lives.lives;
			long coins = StartScene.Server.WalletBalance(Authentication.Session.UserID);

			StoreGame.Press(kVideoAd);
			StoreGame.WaitForButton(kConfirm + "/Yes");
			Assert.Equal("Watch a video to get a free life?", StoreGame.Text(kConfirm + "/Description"));
			StoreGame.Press(kConfirm + "/Yes");
			Assert.True(Program.Play("wait 100"));

			Assert.False(zAdManager.instance.isRewardedVideoAvailable);
			Assert.Null(GameObject.Find(kConfirm));
			Assert.Null(GameObject.Find("UIGlobal/DialogParent/CreditConfirm(Clone)"));
			Assert.Equal(livesBefore, lives.lives);
			Assert.Equal(coins, StartScene.Server.WalletBalance(Authentication.Session.UserID));
			Assert.Empty(StartScene.Server.RequestsTo("/rest/wallet/supersonic"));
			Assert.True(Program.Play("press pfr_map(Clone)/MapZone_DogParkLarge(Clone)/Offset/Nodes/MapNode(Clone) 3"));	// level 16's
			StoreGame.WaitForButton("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
		}
	}
}

using System;
using System.Linq;
using Host;
using leash.core.subsystems;
using leash.game.state;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Iap
{
	public class RecoveryTests : IDisposable
	{
		public void Dispose()
		{
			IapGame.End();
		}

		[Fact]
		public void APaidPurchaseLeftUnfinishedIsRecoveredOnTheMapAndGrantsItsCoins()
		{
			// The game as the host starts it, for a new player whose last purchase was paid but never finished.
			TestEngine.Fresh();	// also the test process's own command line back, after an earlier test's `-startuplevel`
			StartScene.Prepare(StandIn.DataPath);
			JObject config = JObject.Parse(StartScene.Server.AppConfigJson);
			config.Merge(JObject.Parse(IapGame.kStore));
			StartScene.Server.AppConfigJson = config.ToString();
			NimbleBridge_StandIn.Reset();
			NimbleBridge_MTX.StandInAddCatalogItem(IapGame.kCoinsSku, 0.99f);
			string transaction = NimbleBridge_MTX.StandInAddUnfinishedTransaction(IapGame.kCoinsSku);
			eStates state = eStates.none;
			ZEventSystem.AddListener<GameStateEvent>(e => state = e.state);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);

			// Through the age gate and the title to the map.
			string coppa = "UIGlobal/AboveLoadingScreenParent/Coppa(Clone)";
			TestEngine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(s => s.isActiveAndEnabled && Program.PathOf(s.transform) == coppa + "/AgeSlider"));
			Assert.True(Program.Play("slide " + coppa + "/AgeSlider 12"));
			Assert.True(Program.Play("press " + coppa + "/Accept"));
			TestEngine.RunUntil(() => state == eStates.map || Program.Play("press UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play") && Program.Play("wait 10") && Program.Play("press UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim"));
			TestEngine.RunUntil(() => state == eStates.map);

			// As the saga map does when it first loads.
			GameSystems.Get<leash.core.iap.IIAPManager>().RecoverTransactionsAtStartup();
			TestEngine.RunUntil(() => NimbleBridge_MTX.StandInFinalizedTransactionIds.Contains(transaction));

			Assert.Equal(100, StartScene.Server.WalletBalance(Authentication.Session.UserID));
		}
	}
}

using leash.core.config;
using leash.core.network;
using leash.core.shutdown;
using leash.game.logic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	public class PromotionTests
	{
		[Fact]
		public void ALoginPromotionIsCreditedOnceWhileItRuns()
		{
			UserGame.Reset();
			UserGame.EditAppConfig(c => c["gameConfigOverrides"] = new JObject
			{
				["LoginPromoName"] = "SpringLives",
				["LoginPromoReward"] = "InfiniteLives",
				["LoginPromoUIDescKey"] = "#Promo_Spring",
				["LoginPromoRewardQuantity"] = 2,
				["LoginPromoExpireTime"] = "2099-01-01T00:00:00Z",
			});
			Assert.True(UserGame.Start(typeof(IGAEServiceSubsystem), typeof(IShutdownHook), typeof(IGameConfigManager), typeof(leash.game.usermanager.IUserManager), typeof(leash.core.iap.IIAPManager), typeof(leash.game.ICoroutineManager)));
			IGameConfigManager config = UserGame.Get<IGameConfigManager>();
			UserGame.RunUntil(() => config.GetString("LoginPromoName") == "SpringLives");
			UserGame.App("FriendFlixUser");
			zCrazyKitchenCredits credits = UserGame.Instance<zCrazyKitchenCredits>();
			UserGame.RunUntil(() => credits.credits != null);
			int before = credits.credits.Count;

			PromotionalRewardUtil.Check();
			PromotionalRewardUtil.Check();

			zCrazyKitchenCredits.Credit credit = Assert.Single(credits.credits.GetRange(before, credits.credits.Count - before));
			Assert.Equal("SpringLives", credit.promoName);
			Assert.Equal("InfiniteLives", credit.item);
			Assert.Equal(2, credit.quantity);
		}
	}
}

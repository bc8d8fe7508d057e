using leash.core.subsystems;
using leash.game.progress;
using Xunit;

namespace Pets.Tests.Social
{
	public class FriendFlixUserTests : SocialTest
	{
		[Fact]
		public void AcceptedGiftsGiveLivesUpToTheMaximumAndUnlimitedLivesForTheirHours()
		{
			SocialGame.Start();
			IPlayerLives lives = GameSystems.Get<IPlayerLives>();
			lives.LostLife();
			lives.LostLife();

			zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.life, 1, false, "test", false);
			Assert.Equal(zFriendFlixUser.MaxLives - 1, lives.lives);
			zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.life, 5, false, "test", false);
			Assert.Equal(zFriendFlixUser.MaxLives, lives.lives);

			zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.InfiniteLives, 2);
			Assert.True(lives.HasPurchasedUnlimitedLives);
			Assert.InRange(lives.InfiniteLivesTimeRemaining.TotalHours, 1.9, 2.0);
		}
	}
}

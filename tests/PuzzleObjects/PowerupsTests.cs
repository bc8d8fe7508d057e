using leash.game.powerups;
using Pets.Tests.User;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class PowerupsTests
	{
		[Fact]
		public void PowerupDefinitionManagerLoadsTheCatalogueThatGiftsAreLookedUpIn()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IPowerupDefinitionManager)));

			Powerups catalogue = UserGame.Get<IPowerupDefinitionManager>().PowerupsDB;
			Assert.NotNull(catalogue);
			Assert.Contains(catalogue.m_Powerups, p => p.m_DisplayName == "#Powerup_Pregame_Bomb" && p.m_PreGame);
			Powerup hammer = zFriendFlixUser.getPowerup(zFriendFlixUser.GiftTypes.PowerupTileclear);
			Assert.Equal("#Powerup_Friend_Title", hammer.m_DisplayName);
			Assert.Equal(7, hammer.findUnlockLevel);
		}
	}
}

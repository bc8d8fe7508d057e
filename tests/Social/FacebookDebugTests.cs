using System.Collections.Generic;
using leash.core.debug;
using leash.game.facebook;
using leash.core.subsystems;
using Xunit;

namespace Pets.Tests.Social
{
	public class FacebookDebugTests : SocialTest
	{
		private static DebugMenuItem Item(string folder, string name)
		{
			List<DebugMenuItem> items = new List<DebugMenuItem>();
			Dictionary<string, string> folders = new Dictionary<string, string>();
			DebugMenu.GetDebugMenuItems(folder, ref items, ref folders);
			return items.Find(item => item.Key == folder + "/" + name);
		}

		[Fact]
		public void FacebookDebugAddsItsMenuItemsAndAddsAGiftFromTheChosenFriend()
		{
			SocialGame.Start();
			SocialGame.LogInWithFriend();
			Assert.NotNull(GameSystems.Get<IFacebookDebug>());
			Assert.NotNull(Item("Facebook", "LogFriends"));
			Assert.NotNull(Item("Facebook", "LogAppRequests"));

			DebugMenu.AddString("Facebook/DebugAppRequestFromKey", SocialGame.FriendId);
			Item("Facebook", "AddGiftReceived").UpdateActionValue();

			Assert.Equal(1, GameSystems.Get<IMessageCenterManager>().UnreadAppRequestCount);
		}
	}
}

using System.Collections.Generic;
using leash.core.debug;
using GameServer;
using leash.core.inbox;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Social
{
	public class InboxTests : SocialTest
	{
		private static GameServerStandIn SignedIn()
		{
			SocialGame.Start();
			Authentication.Logout();
			GameServerStandIn server = UserGame.Server;
			bool? signedIn = null;
			Authentication.LoginUser(ok => signedIn = ok, false);
			SocialGame.RunUntil(() => signedIn.HasValue);
			return server;
		}

		// The messages the server keeps for the signed-in player.
		private static List<string> Mine(GameServerStandIn server)
		{
			return server.InboxMessages.FindAll(m => m.Contains("\"socialNetworkId\": \"" + Authentication.Session.UserID + "\""));
		}

		private static void Press(string key)
		{
			List<DebugMenuItem> items = new List<DebugMenuItem>();
			Dictionary<string, string> folders = new Dictionary<string, string>();
			DebugMenu.GetDebugMenuItems("Inbox", ref items, ref folders);
			items.Find(item => item.Key == key).UpdateActionValue();
		}

		[Fact]
		public void TheInboxDebugMenuSendsAMessageToThePlayerAndFetchesIt()
		{
			GameServerStandIn server = SignedIn();
			InboxDebugMenu.InitInboxDebug();

			Press("Inbox/SendMessageToSelf");
			SocialGame.RunUntil(() => Mine(server).Count == 1);
			Press("Inbox/Update Messages");
			SocialGame.RunUntil(() => Singleton<InboxService>.Instance.MessagesCache.Count == 1);

			InboxMessageModel message = new List<InboxMessageModel>(Singleton<InboxService>.Instance.MessagesCache.Values)[0];
			Assert.Equal(Authentication.Session.UserID, message.inboxData.receiver.socialNetworkId);
			Assert.Equal("test", message.gameData.data);
		}

		[Fact]
		public void ReadAndDeletedMessagesAreMarkedAndGoneOnTheServer()
		{
			GameServerStandIn server = SignedIn();
			InboxService inbox = Singleton<InboxService>.Instance;
			CreateMessageRequest request = new CreateMessageRequest();
			request.Template = "Gift";
			request.Sender = inbox.RetrieveUserAccounts()[0];
			request.Receiver = inbox.RetrieveUserAccounts()[0];
			inbox.CreateMessage(request);
			inbox.CreateMessage(request);
			SocialGame.RunUntil(() => Mine(server).Count == 2);
			GetMessagesRequest mine = new GetMessagesRequest();
			mine.Receivers = inbox.RetrieveUserAccounts();
			inbox.RetrieveMessages(mine);
			SocialGame.RunUntil(() => inbox.MessagesCache.Count == 2);
			List<long> ids = new List<long>(inbox.MessagesCache.Keys);

			inbox.ReadMessages(new List<long> { ids[0] });
			inbox.DeleteMessages(new List<long> { ids[1] });
			SocialGame.RunUntil(() => Mine(server).Count == 1 && Mine(server)[0].Contains("\"isRead\": true"));
		}

		[Fact]
		public void WithoutASessionTheInboxAsksForNoMessages()
		{
			GameServerStandIn server = SignedIn();
			Authentication.Logout();
			int asked = server.RequestsTo("/inbox/").Count;
			Singleton<InboxService>.Instance.CheckForNewMessages();

			Assert.Empty(Singleton<InboxService>.Instance.RetrieveUserAccounts());
			Singleton<InboxService>.Instance.RetrieveMessages(new GetMessagesRequest());
			Assert.Equal(asked, server.RequestsTo("/inbox/").Count);
		}
	}
}

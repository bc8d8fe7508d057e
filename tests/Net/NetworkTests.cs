using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using com.ea.pets.model.proto;
using GameServer;
using leash.core.config;
using leash.core.network;
using leash.game.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Net
{
	public class NetworkTests
	{
		private static GameServerStandIn Begin()
		{
			StandIn.Reset();
			Samite.Initialize();
			Authentication.Logout();
			return NetTestServer.Start();
		}

		private static UserSession SignIn()
		{
			bool? signedIn = null;
			Authentication.LoginUser(ok => signedIn = ok, false);
			NetTestServer.RunUntil(() => signedIn.HasValue);
			Assert.True(signedIn.Value);
			return Authentication.Session;
		}

		[Fact]
		public void HttpRequestAnswersAndRaisesServerReachable()
		{
			GameServerStandIn server = Begin();
			server.PutFile("/files/hello.txt", "hello");
			bool reachable = false;
			ZEventSystem.EventDelegate<ServerIsReachableEvent> onReachable = e => reachable = true;
			ZEventSystem.AddListener(onReachable);

			HTTPResponse answer = null;
			new HTTPRequest(server.BaseAddress + "/files/hello.txt").WithGetMethod().WithCallback(r => answer = r).Send();
			NetTestServer.RunUntil(() => answer != null && reachable);
			ZEventSystem.RemoveListener(onReachable);

			Assert.True(answer.IsSuccess);
			Assert.Equal("hello", answer.Result);
			Assert.Equal(200, answer.StatusCode);
		}

		[Fact]
		public void HttpRequestToAClosedPortFailsAndRaisesServerUnreachable()
		{
			Begin();
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			bool unreachable = false;
			ZEventSystem.EventDelegate<ServerIsUnreachableEvent> onUnreachable = e => unreachable = true;
			ZEventSystem.AddListener(onUnreachable);

			HTTPResponse answer = null;
			new HTTPRequest("http://127.0.0.1:" + closedPort + "/nothing").WithCallback(r => answer = r).Send();
			NetTestServer.RunUntil(() => answer != null && unreachable);
			ZEventSystem.RemoveListener(onUnreachable);

			Assert.False(answer.IsSuccess);
			Assert.NotNull(answer.Error);
			Assert.Equal(0, answer.StatusCode);
		}

		[Fact]
		public void LoginUserStartsASessionWithTheGameServer()
		{
			GameServerStandIn server = Begin();
			bool announced = false;
			ZEventSystem.EventDelegate<AuthenticationSuccessEvent> onSuccess = e => announced = true;
			ZEventSystem.AddListener(onSuccess);

			UserSession session = SignIn();
			ZEventSystem.RemoveListener(onSuccess);

			Assert.True(Authentication.IsAuthenticated);
			Assert.False(string.IsNullOrEmpty(session.UserID));
			Assert.False(string.IsNullOrEmpty(session.SessionID));
			Assert.Equal(server.Country, session.Country);
			Assert.True(announced);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)Newtonsoft.Json.Linq.JObject.Parse(server.RequestsTo(Authentication.kLoginEndpoint)[0].Text)["deviceId"]);

			// The server also lists an account of a kind this version doesn't know: the sign-in keeps the others.
			server.LinkIdentity(session.UserID, "twitter", "t-1");
			server.LinkIdentity(session.UserID, "facebook", "f-1");
			Authentication.Logout();
			session = SignIn();
			Assert.Equal("f-1", Assert.Single(session.SocialIdentities).ExternalID);
		}

		[Fact]
		public void LoginFailureLeavesThePlayerSignedOut()
		{
			GameServerStandIn server = Begin();
			server.Fail(Authentication.kLoginEndpoint, 500);
			bool? signedIn = null;
			Authentication.LoginUser(ok => signedIn = ok, false);
			NetTestServer.RunUntil(() => signedIn.HasValue);
			server.Fail(Authentication.kLoginEndpoint, 0);

			Assert.False(signedIn.Value);
			Assert.False(Authentication.IsAuthenticated);
		}

		[Fact]
		public void SavedGameStateIsWhatALaterLoadReturns()
		{
			Begin();
			UserSession session = SignIn();
			PlayerStateDTO state = new PlayerStateDTO { LastCompletedLevelIndex = 7, SwrveUserId = "swrve-1" };
			state.LevelHighScores.Add(1200);

			SetPlayerStateResponse saved = null;
			UserGamestate.SaveGamestate(state, r => saved = r, string.Empty, "test save");
			NetTestServer.RunUntil(() => saved != null);
			PlayerStateDTO loaded = null;
			UserGamestate.LoadGamestate(s => loaded = s);
			NetTestServer.RunUntil(() => loaded != null);

			Assert.True(saved.ChecksumOK);
			Assert.Equal(7, loaded.LastCompletedLevelIndex);
			Assert.Equal(new List<int> { 1200 }, loaded.LevelHighScores);
			Assert.Same(loaded, UserGamestate.PlayerStateDTO);
		}

		[Fact]
		public void SaveWithAStaleHashAnswersTheServersStateToMerge()
		{
			GameServerStandIn server = Begin();
			UserSession session = SignIn();
			PlayerStateDTO first = new PlayerStateDTO { LastCompletedLevelIndex = 3 };
			SetPlayerStateResponse answer = null;
			UserGamestate.SaveGamestate(first, r => answer = r, string.Empty, "first");
			NetTestServer.RunUntil(() => answer != null);

			answer = null;
			UserGamestate.SaveGamestate(new PlayerStateDTO { LastCompletedLevelIndex = 1 }, r => answer = r, "stale-hash", "second");
			NetTestServer.RunUntil(() => answer != null);

			Assert.False(answer.ChecksumOK);
			Assert.Equal(3, answer.PlayerState.LastCompletedLevelIndex);
			MemoryStream kept = new MemoryStream(server.SavedState(session.UserID));
			Assert.Equal(3, ((PlayerStateDTO)new com.ea.pets.model.Serializer().Deserialize(kept, null, typeof(PlayerStateDTO))).LastCompletedLevelIndex);
		}

		// In the started game, a 401 answer raises UserNotAuthenticated, which shows the Quit/Retry dialog; Retry restarts
		// the game, which fetches the app config again (the server answering properly now).
		[Fact]
		public void A401AnswerRaisesUserNotAuthenticatedAndItsDialogsRetryFetchesTheConfigAgain()
		{
			GameServerStandIn server = Pets.Tests.TestEngine.Server;
			Pets.Tests.User.UserGame.StartOnTheMap();
			leash.game.systems.GameStartup first = leash.game.systems.GameStartup.Instance;
			int configFetches = server.RequestsTo("/cdn/").Count;
			server.Fail("/rest/user/", 401);
			bool raised = false;
			ZEventSystem.EventDelegate<UserNotAuthenticatedEvent> onRaised = e => raised = true;
			ZEventSystem.AddListener(onRaised);

			UserGamestate.LoadGamestate(s => { });
			NetTestServer.RunUntil(() => raised && Object.FindObjectOfType<ScreenDialog>() != null);
			ZEventSystem.RemoveListener(onRaised);
			server.Fail("/rest/user/", 0);
			ScreenDialog dialog = Object.FindObjectOfType<ScreenDialog>();
			StandIn.RunFrames(30);
			Assert.Equal(UIDialogType.SmallTwoButtonDialog, dialog.m_DialogType);
			Assert.Equal(leash.game.localization.PetsLocalization.Get("strings", "#concPlayTitle"), dialog.m_DialogTitle.text);
			Assert.True(dialog.m_DialogChoiceBox.transform.Find("Choice1").gameObject.activeSelf);

			// Retry. A save that the game posted as the server began to answer 401 has its own dialog, which shows once this one
			// closes (the restart waits for it): each is answered with Retry until the game has restarted.
			System.Func<bool> restarted = () => leash.game.systems.GameStartup.Instance != null && leash.game.systems.GameStartup.Instance != first && leash.core.subsystems.GameSystems.Instance.IsInitialized;
			while (true)
			{
				ScreenDialog answered = dialog;
				answered.m_DialogChoiceBox.transform.Find("Choice1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();	// Retry
				NetTestServer.RunUntil(() => restarted() || ((dialog = Object.FindObjectOfType<ScreenDialog>()) != null && dialog != answered));
				if (restarted())
				{
					break;
				}
				StandIn.RunFrames(30);
			}

			Assert.True(server.RequestsTo("/cdn/").Count > configFetches);
		}

		[Fact]
		public void A404AnswerRaisesEntityNotFound()
		{
			GameServerStandIn server = Begin();
			SignIn();
			server.Fail("/rest/user/", 404);
			bool raised = false;
			ZEventSystem.EventDelegate<EntityNotFoundEvent> onRaised = e => raised = true;
			ZEventSystem.AddListener(onRaised);

			UserGamestate.LoadGamestate(s => { });
			NetTestServer.RunUntil(() => raised);
			server.Fail("/rest/user/", 0);
			ZEventSystem.RemoveListener(onRaised);

			Assert.True(raised);
		}
	}
}

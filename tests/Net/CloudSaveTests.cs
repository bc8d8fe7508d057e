using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ea.pets.model.proto;
using GameServer;
using Host;
using leash.core.network;
using leash.game.progress;
using leash.game.state;
using leash.game.usermanager;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Net
{
	public class CloudSaveTests
	{
		internal static PlayerStateDTO Read(byte[] state)
		{
			return (PlayerStateDTO)new com.ea.pets.model.Serializer().Deserialize(new MemoryStream(state), null, typeof(PlayerStateDTO));
		}

		private static DialogManagerSaveData Dialogs(int type, long viewed)
		{
			DialogManagerSaveData dialogs = new DialogManagerSaveData();
			dialogs.DialogSaves.Add(new DialogSaveData { DialogType = type, ViewCount = 1, LastViewedTime = viewed });
			return dialogs;
		}

		// Another device saved first: the save's checksum fails, the two states are merged (the greater score of each
		// level, the newer view of a dialog, the powerups of the one that has any) and saved again, once.
		[Fact]
		public void ASaveAfterAnotherDevicesSaveMergesBothStatesAndSavesTheMergeOnce()
		{
			UserGame.Reset();
			GameServerStandIn server = UserGame.Server;
			Assert.True(UserGame.Start(typeof(IUserManager), typeof(IGAEServiceSubsystem), typeof(IPlayerLives)));
			ICurrentUser user = zCurrentUser.instance;
			user.InitOnStart();
			UserGame.RunUntil(() => Authentication.Session != null && server.SavedState(Authentication.Session.UserID) != null);
			string userId = Authentication.Session.UserID;

			PlayerStateDTO other = new PlayerStateDTO { DialogManagerSaveData = Dialogs(8, 200), Powerups = "{\"0\":{\"count\":3}}" };
			other.LevelHighScores.AddRange(new[] { 50, 5000 });
			MemoryStream otherBytes = new MemoryStream();
			new com.ea.pets.model.Serializer().Serialize(otherBytes, other);
			server.PutState(userId, otherBytes.ToArray());
			PlayerStateDTO local = user.GetPlayerStateDTO();
			local.LevelHighScores.Clear();
			local.LevelHighScores.Add(100);
			local.DialogManagerSaveData = Dialogs(8, 100);
			local.Powerups = "";	// none saved on this device

			user.save(UserDataStore.Server, "test save");
			UserGame.RunUntil(() => Read(server.SavedState(userId)).LevelHighScores[0] == 100);
			UserGame.RunSeconds(1);

			PlayerStateDTO saved = Read(server.SavedState(userId));
			Assert.Equal(new List<int> { 100, 5000 }, saved.LevelHighScores);
			Assert.Equal(200, Assert.Single(saved.DialogManagerSaveData.DialogSaves).LastViewedTime);
			Assert.Equal(3, Assert.Single(new PowerupInventoryEvent(saved.Powerups).invList, i => i.PowerupIndex == 0).available);
			Assert.Single(server.RequestsTo("/rest/user/" + userId).FindAll(r => r.Headers.ContainsKey("save_point") && r.Headers["save_point"] == "Checksum Failed, Post-merge"));
		}

		// A low-memory device leaving the title goes to the sync state on its way to the map: the Sync component saves the
		// player's state to the server, then the game moves on to the next state (the map).
		[Fact]
		public void TheSyncStateSavesToTheServerThenGoesOnToTheMap()
		{
			List<eStates> states = new List<eStates>();
			TestEngine.Fresh();
			SystemInfo.systemMemorySize = 512;
			try
			{
				ZEventSystem.AddListener<GameStateEvent>(e => states.Add(e.state));
				StartScene.Prepare(StandIn.DataPath);
				UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
				string coppa = "UIGlobal/AboveLoadingScreenParent/Coppa(Clone)";
				string play = "UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play";
				UserGame.RunUntil(() => Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(b => b.isActiveAndEnabled && Program.PathOf(b.transform) == coppa + "/AgeSlider"));
				Assert.True(Program.Play("slide " + coppa + "/AgeSlider 12"));
				Assert.True(Program.Play("press " + coppa + "/Accept"));
				UserGame.RunUntil(() => Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == play));
				Assert.True(Program.Play("wait 10"));
				Assert.True(Program.Play("press " + play));
				Puzzle.PuzzleBoard.WaitForButton("UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim");	// the login promotion's credit
				Assert.True(Program.Play("press UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim"));
				UserGame.RunUntil(() => states.LastOrDefault() == eStates.map && GameObject.Find("pfr_map(Clone)") != null && Saves("Low-mem device sync state") > 0);
			}
			finally
			{
				SystemInfo.systemMemorySize = 2048;
				typeof(zApplication).GetProperty("isLowMemoryDevice").SetValue(null, false);
			}

			Assert.Equal(new[] { eStates.title, eStates.Sync, eStates.map }, states);
		}

		// A save queued through the Parse wrapper (as the debug resets queue one) ends when the server has answered it, a
		// success; after a switch of Parse user outside the queue, the next queued save still ends with its own answer (offline,
		// a failure).
		[Fact]
		public void AQueuedSaveEndsWithTheServersAnswerAlsoAfterASwitchOfUser()
		{
			UserGame.StartOnTheMap();
			string userId = Authentication.Session.UserID;
			List<CParseOperationEvent> ended = new List<CParseOperationEvent>();
			ZEventSystem.EventDelegate<CParseOperationEvent> onEnded = e =>
			{
				if (e.Operation == CParseWrapper.EOperation.SaveData)
				{
					ended.Add(e);
				}
			};
			ZEventSystem.AddListener(onEnded);
			int saves = Saves("Parse Save Operation");

			CParseWrapper.QueueOperationIfNecessary(CParseWrapper.EOperation.SaveData);
			UserGame.RunUntil(() => ended.Count == 1);
			Assert.True(ended[0].Result);
			Assert.Equal(saves + 1, Saves("Parse Save Operation"));

			zFriendFlixUser.instance.StartCoroutine(CParseWrapper.LoginAsDifferentParseUserCR(userId, new CParseWrapper.CParseOperationResult(), false));
			Assert.True(Program.Play("offline"));
			CParseWrapper.QueueOperationIfNecessary(CParseWrapper.EOperation.SaveData);
			UserGame.RunUntil(() => ended.Count == 2);
			ZEventSystem.RemoveListener(onEnded);
			Assert.False(ended[1].Result);
		}

		// An immediate cloud call made with credentials of its own goes out under them.
		[Fact]
		public void ACloudCallGoesOutUnderTheCredentialsItIsGiven()
		{
			UserGame.StartOnTheMap();

			ZParseOperation call = CParseWrapper.CloudCall("ping", new System.Collections.Hashtable(), 0, null, new CParseCredentials("test-app", "test-key"));
			UserGame.RunUntil(() => call.IsDone);

			GameServerStandIn.RecordedRequest sent = Assert.Single(UserGame.Server.RequestsTo("/parse/functions/ping"));
			Assert.Equal("test-app", sent.Headers["X-Parse-Application-Id"]);
			Assert.Equal("test-key", sent.Headers["X-Parse-REST-API-Key"]);
		}

		// The player's saves to the server at the save point.
		private static int Saves(string savePoint)
		{
			return Authentication.Session == null ? 0 : TestEngine.Server.RequestsTo("/rest/user/" + Authentication.Session.UserID).Count(r => r.Headers.ContainsKey(UserGamestate.kSavePointHeader) && r.Headers[UserGamestate.kSavePointHeader] == savePoint);
		}
	}
}

using System.Collections.Generic;
using System.IO;
using com.ea.pets.model.proto;
using GameServer;
using leash.core.network;
using leash.game.progress;
using leash.game.usermanager;
using Pets.Tests.User;
using Xunit;

namespace Pets.Tests.Net
{
	public class CloudSaveTests
	{
		private static PlayerStateDTO Read(byte[] state)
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
		// level, the newer view of a dialog) and saved again, once.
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

			PlayerStateDTO other = new PlayerStateDTO { DialogManagerSaveData = Dialogs(8, 200) };
			other.LevelHighScores.AddRange(new[] { 50, 5000 });
			MemoryStream otherBytes = new MemoryStream();
			new com.ea.pets.model.Serializer().Serialize(otherBytes, other);
			server.PutState(userId, otherBytes.ToArray());
			PlayerStateDTO local = user.GetPlayerStateDTO();
			local.LevelHighScores.Clear();
			local.LevelHighScores.Add(100);
			local.DialogManagerSaveData = Dialogs(8, 100);

			user.save(UserDataStore.Server, "test save");
			UserGame.RunUntil(() => Read(server.SavedState(userId)).LevelHighScores[0] == 100);
			UserGame.RunSeconds(1);

			PlayerStateDTO saved = Read(server.SavedState(userId));
			Assert.Equal(new List<int> { 100, 5000 }, saved.LevelHighScores);
			Assert.Equal(200, Assert.Single(saved.DialogManagerSaveData.DialogSaves).LastViewedTime);
			Assert.Single(server.RequestsTo("/rest/user/" + userId).FindAll(r => r.Headers.ContainsKey("save_point") && r.Headers["save_point"] == "Checksum Failed, Post-merge"));
		}
	}
}

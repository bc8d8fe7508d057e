// Stand-in for the game's own servers: what outlives a run (part of the game servers' stand-in, see GameServerStandIn.cs).
// Started on a folder (Start(folder)), the server keeps its users (their devices, session keys and saved states) and the
// linked social accounts in folder/server.json: read at its start, written when it stops (Dispose).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		private string m_StoreFile;

		/// <summary>Starts a server that keeps its users, saved states and linked accounts in a folder.</summary>
		public static GameServerStandIn Start(string folder)
		{
			GameServerStandIn server = Start();
			server.Load(Path.Combine(folder, "server.json"));
			return server;
		}

		/// <summary>Stops and starts again at the same address: keeps its users and linked accounts in its folder, forgets
		/// them, and reads them again, as its next run does.</summary>
		public void Restart()
		{
			lock (m_Lock)
			{
				Keep();
				m_UsersById.Clear();
				m_UsersByDevice.Clear();
				m_Identities.Clear();
				Load(m_StoreFile);
			}
		}

		private void Load(string file)
		{
			lock (m_Lock)
			{
				m_StoreFile = file;
				if (!File.Exists(file))
				{
					return;
				}
				JObject store = JObject.Parse(File.ReadAllText(file));
				m_NextUserId = (int)store["nextUserId"];
				m_NextIdentityId = (long)store["nextIdentityId"];
				foreach (JObject kept in (JArray)store["users"])
				{
					string state = (string)kept["state"];
					User user = new User { Id = (string)kept["id"], SessionKey = (string)kept["sessionKey"], State = state == null ? null : Convert.FromBase64String(state), BaseHash = (string)kept["baseHash"] };
					m_UsersById[user.Id] = user;
				}
				foreach (KeyValuePair<string, JToken> device in (JObject)store["devices"])
				{
					m_UsersByDevice[device.Key] = m_UsersById[(string)device.Value];
				}
				foreach (JObject kept in (JArray)store["identities"])
				{
					m_Identities.Add(new Identity { Id = (long)kept["id"], UserId = (string)kept["userId"], Type = (string)kept["type"], ExternalId = (string)kept["externalId"] });
				}
			}
		}

		private void Keep()
		{
			lock (m_Lock)
			{
				if (m_StoreFile == null)
				{
					return;
				}
				JArray users = new JArray();
				foreach (User user in m_UsersById.Values)
				{
					users.Add(new JObject { { "id", user.Id }, { "sessionKey", user.SessionKey }, { "state", user.State == null ? null : Convert.ToBase64String(user.State) }, { "baseHash", user.BaseHash } });
				}
				JObject devices = new JObject();
				foreach (KeyValuePair<string, User> device in m_UsersByDevice)
				{
					devices[device.Key] = device.Value.Id;
				}
				JArray identities = new JArray();
				foreach (Identity identity in m_Identities)
				{
					identities.Add(new JObject { { "id", identity.Id }, { "userId", identity.UserId }, { "type", identity.Type }, { "externalId", identity.ExternalId } });
				}
				JObject store = new JObject { { "nextUserId", m_NextUserId }, { "nextIdentityId", m_NextIdentityId }, { "users", users }, { "devices", devices }, { "identities", identities } };
				Directory.CreateDirectory(Path.GetDirectoryName(m_StoreFile));
				File.WriteAllText(m_StoreFile, store.ToString());
			}
		}
	}
}

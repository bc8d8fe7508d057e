// Stand-in for the game server's social endpoints (linked social accounts) and for the inbox message server; part of GameServerStandIn.
//   /rest/user/{id}/identity          POST  {"identityType","externalId","credentials"} links a social account to the user ->
//                                           {"id","userId","externalId","type"}; 409 {"error":{"details":{"conflictUserId"}}} when
//                                           another user has it; 400 without externalId or credentials
//   /rest/user/{id}/identity/relink   POST  {"toUserId","identities":[{"identityType","externalId","credentials"}]} links each account
//                                           to user toUserId wherever it is linked now ("anonymous" is a device id: the device then
//                                           signs in as toUserId) -> {"identities":[{"id","userId","externalId","type"}]}; 404 unknown toUserId
//   /rest/user/login answers the user's linked social accounts as "identities".
//   /inbox/api/createMessage          POST  {"template","sender","receiver","expirationDate","gameData"} -> {"status":"ok","id"}
//   /inbox/api/getMessages            POST  {"receivers":[{"gameType","socialNetworkType","socialNetworkId"}]} -> {"hash","status",
//                                           "messages":[{"inboxData":{"Id","sender","receiver","expirationType","expirationDate",
//                                           "isRead"},"gameData":{"type","titleHAL","data"}}]} (the messages to any of the receivers)
//   /inbox/api/readMessages           POST  [ids] marks them read
//   /inbox/api/deleteMessages         POST  [ids] deletes them
// The inbox is the game's inbox server (InboxService.gameInboxServerHost): point that setting at BaseAddress + "/inbox".
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		private class Identity
		{
			public long Id;
			public string UserId;
			public string Type;
			public string ExternalId;
		}

		private class InboxMessage
		{
			public long Id;
			public JToken Sender;
			public JToken Receiver;
			public long ExpirationDate;
			public string Template;
			public string GameData;
			public bool IsRead;
		}

		private readonly List<Identity> m_Identities = new List<Identity>();
		private readonly List<InboxMessage> m_Inbox = new List<InboxMessage>();
		private long m_NextIdentityId = 1;
		private long m_NextMessageId = 1;

		/// <summary>Links a social account to a user, as if done from another device (the user is created when new).</summary>
		public void LinkIdentity(string userId, string identityType, string externalId)
		{
			lock (m_Lock)
			{
				if (!m_UsersById.ContainsKey(userId))
				{
					m_UsersById[userId] = new User { Id = userId, SessionKey = Guid.NewGuid().ToString("N") };
				}
				Identity identity = FindIdentity(identityType, externalId);
				if (identity == null)
				{
					identity = new Identity { Id = m_NextIdentityId++, Type = identityType, ExternalId = externalId };
					m_Identities.Add(identity);
				}
				identity.UserId = userId;
			}
		}

		/// <summary>Forgets every linked social account (a test's fresh start).</summary>
		public void ForgetIdentities()
		{
			lock (m_Lock)
			{
				m_Identities.Clear();
			}
		}

		/// <summary>The user a social account is linked to, or null.</summary>
		public string LinkedUserOf(string identityType, string externalId)
		{
			lock (m_Lock)
			{
				Identity identity = FindIdentity(identityType, externalId);
				return identity != null ? identity.UserId : null;
			}
		}

		/// <summary>The inbox messages kept (not deleted), as JSON.</summary>
		public List<string> InboxMessages
		{
			get
			{
				lock (m_Lock)
				{
					return m_Inbox.ConvertAll(message => MessageJson(message).ToString());
				}
			}
		}

		private int AnswerSocial(RecordedRequest request, string[] parts, ref byte[] answer)
		{
			if (request.Method != "POST")
			{
				return 0;
			}
			if (parts.Length == 4 && parts[0] == "rest" && parts[1] == "user" && parts[3] == "identity")
			{
				return LinkIdentity(request, parts[2], ref answer);
			}
			if (parts.Length == 5 && parts[0] == "rest" && parts[1] == "user" && parts[3] == "identity" && parts[4] == "relink")
			{
				return RelinkIdentities(request, parts[2], ref answer);
			}
			if (parts.Length == 3 && parts[0] == "inbox" && parts[1] == "api")
			{
				return Inbox(request, parts[2], ref answer);
			}
			return 0;
		}

		private JArray IdentitiesOf(string userId)
		{
			JArray identities = new JArray();
			lock (m_Lock)
			{
				foreach (Identity identity in m_Identities)
				{
					if (identity.UserId == userId)
					{
						identities.Add(new JObject { { "id", identity.Id.ToString() }, { "externalId", identity.ExternalId }, { "type", identity.Type } });
					}
				}
			}
			return identities;
		}

		private Identity FindIdentity(string type, string externalId)
		{
			return m_Identities.Find(identity => identity.Type == type && identity.ExternalId == externalId);
		}

		private int LinkIdentity(RecordedRequest request, string userId, ref byte[] answer)
		{
			User user;
			int status = Authorize(request, userId, out user);
			if (status != 200)
			{
				return status;
			}
			JObject body = JObject.Parse(request.Text);
			string type = ((string)body["identityType"] ?? string.Empty).ToLowerInvariant();
			string externalId = (string)body["externalId"];
			if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(externalId) || string.IsNullOrEmpty((string)body["credentials"]))
			{
				return 400;
			}

			Identity identity;
			lock (m_Lock)
			{
				identity = FindIdentity(type, externalId);
				if (identity != null && identity.UserId != userId)
				{
					JObject details = new JObject { { "conflictUserId", UserIdJson(identity.UserId) } };
					JObject error = new JObject { { "code", 409 }, { "message", "identity already linked" }, { "details", details } };
					answer = Encoding.UTF8.GetBytes(new JObject { { "error", error } }.ToString());
					return 409;
				}
				if (identity == null)
				{
					identity = new Identity { Id = m_NextIdentityId++, UserId = userId, Type = type, ExternalId = externalId };
					m_Identities.Add(identity);
				}
			}
			answer = Encoding.UTF8.GetBytes(IdentityJson(identity).ToString());
			return 200;
		}

		private int RelinkIdentities(RecordedRequest request, string userId, ref byte[] answer)
		{
			User caller;
			int status = Authorize(request, userId, out caller);
			if (status != 200)
			{
				return status;
			}
			JObject body = JObject.Parse(request.Text);
			string toUserId = (string)body["toUserId"];
			JArray relinked = new JArray();
			lock (m_Lock)
			{
				User target;
				if (toUserId == null || !m_UsersById.TryGetValue(toUserId, out target))
				{
					return 404;
				}
				foreach (JToken item in (JArray)body["identities"] ?? new JArray())
				{
					string type = ((string)item["identityType"] ?? string.Empty).ToLowerInvariant();
					string externalId = (string)item["externalId"];
					if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(externalId))
					{
						return 400;
					}
					if (type == "anonymous")
					{
						// The device's id: the device signs in as the target user from now on.
						m_UsersByDevice[externalId] = target;
						relinked.Add(new JObject { { "id", "0" }, { "userId", UserIdJson(toUserId) }, { "externalId", externalId }, { "type", type } });
						continue;
					}
					Identity identity = FindIdentity(type, externalId);
					if (identity == null)
					{
						identity = new Identity { Id = m_NextIdentityId++, Type = type, ExternalId = externalId };
						m_Identities.Add(identity);
					}
					identity.UserId = toUserId;
					relinked.Add(IdentityJson(identity));
				}
			}
			answer = Encoding.UTF8.GetBytes(new JObject { { "identities", relinked } }.ToString());
			return 200;
		}

		// A user id as the server answers it: a number (the ids it makes are numbers).
		private static JToken UserIdJson(string userId)
		{
			long number;
			return long.TryParse(userId, out number) ? (JToken)number : userId;
		}

		private static JObject IdentityJson(Identity identity)
		{
			return new JObject
			{
				{ "id", identity.Id },
				{ "userId", UserIdJson(identity.UserId) },
				{ "externalId", identity.ExternalId },
				{ "type", identity.Type },
			};
		}

		private int Inbox(RecordedRequest request, string call, ref byte[] answer)
		{
			JToken body = JToken.Parse(request.Text);
			JObject result = new JObject { { "status", "ok" } };
			lock (m_Lock)
			{
				switch (call)
				{
					case "createMessage":
						InboxMessage message = new InboxMessage
						{
							Id = m_NextMessageId++,
							Sender = body["sender"],
							Receiver = body["receiver"],
							ExpirationDate = (long?)body["expirationDate"] ?? 0L,
							Template = (string)body["template"],
							GameData = (string)body["gameData"],
						};
						if (message.Receiver == null || message.Receiver.Type != JTokenType.Object)
						{
							return 400;
						}
						m_Inbox.Add(message);
						result["id"] = message.Id;
						break;
					case "getMessages":
						JArray messages = new JArray();
						foreach (InboxMessage kept in m_Inbox)
						{
							foreach (JToken receiver in (JArray)body["receivers"] ?? new JArray())
							{
								if (SameUser(kept.Receiver, receiver))
								{
									messages.Add(MessageJson(kept));
									break;
								}
							}
						}
						result["hash"] = string.Empty;
						result["messages"] = messages;
						break;
					case "readMessages":
					case "deleteMessages":
						HashSet<long> ids = new HashSet<long>();
						foreach (JToken id in (JArray)body)
						{
							ids.Add((long)id);
						}
						if (call == "readMessages")
						{
							m_Inbox.ForEach(kept => kept.IsRead |= ids.Contains(kept.Id));
						}
						else
						{
							m_Inbox.RemoveAll(kept => ids.Contains(kept.Id));
						}
						break;
					default:
						return 404;
				}
			}
			answer = Encoding.UTF8.GetBytes(result.ToString());
			return 200;
		}

		private static bool SameUser(JToken a, JToken b)
		{
			return (string)a["socialNetworkId"] == (string)b["socialNetworkId"]
				&& (int?)a["socialNetworkType"] == (int?)b["socialNetworkType"]
				&& (int?)a["gameType"] == (int?)b["gameType"];
		}

		private static JObject MessageJson(InboxMessage message)
		{
			JObject inboxData = new JObject
			{
				{ "Id", message.Id },
				{ "sender", message.Sender },
				{ "receiver", message.Receiver },
				{ "expirationType", 0 },
				{ "expirationDate", message.ExpirationDate },
				{ "isRead", message.IsRead },
			};
			JObject gameData = new JObject
			{
				{ "type", 0 },
				{ "titleHAL", message.Template },
				{ "data", message.GameData },
			};
			return new JObject { { "inboxData", inboxData }, { "gameData", gameData } };
		}
	}
}

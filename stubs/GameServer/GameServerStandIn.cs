// Stand-in for the game's own servers (config CDN, game server, admin server, Parse, Loggly, DLC CDN): one small HTTP server
// on 127.0.0.1 at a free port. It keeps what it is sent so that it can be read back: a saved game state is what a later load
// returns, and every request is recorded. The app config and the DLC files are files it serves (PutFile / AppConfigJson).
//   /cdn/appconfig/{env}/{version}/entry   GET   the app config (AppConfigJson)
//   /rest/user/login                       POST  {"deviceId"} -> {"userId","sessionKey","country","identities":[]} (one user per device)
//   /rest/user/{id}/gamestate              GET   the saved PlayerStateDTO (protobuf; empty when none)
//                                          POST  a PlayerStateDTO with header last_hash: kept when the hash is the MD5 of the kept
//                                                state (or none is kept), or the hash the last kept save was based on (the client
//                                                keeps its hash across its own saves); answers SetPlayerStateResponse {ChecksumOK, PlayerState}
//                                          DELETE forgets it
//   /rest/leaderboard/scores               POST  PlayerScoresRequest -> PlayerScoresResponse: each asked-for user's saved scores and progress
//   /parse/functions/{name}                POST  {"result": ParseResults[name] or null}
//   /parse/classes/{class}[/{objectId}]    GET ?where={json} -> {"results":[objects whose keys equal where's]}; POST adds, PUT updates
//   /loggly/bulk/{token}/tag/{tag}         POST  recorded, so the lines the game logged can be read back (RequestsTo)
//   /advice/{platform}/{type}              POST  the difficulty advice, from the seed table at /dda/{platform}/seed.txt (GameServerStandIn.Advice.cs)
//   anything else                          GET   a file put with PutFile, else 404
// The /rest endpoints other than login need the headers user_id and session_key of a signed-in user (401 otherwise, 404 for an unknown user).
// Fail(pathPrefix, status) makes the requests under a path answer that status, as a failing server would.
// Started on a folder, it keeps its users, saved states and linked accounts there for its next run (GameServerStandIn.Store.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn : IDisposable
	{
		public class RecordedRequest
		{
			public string Method;
			public string Path;
			public string Query;
			public Dictionary<string, string> Headers;
			public byte[] Body;

			public string Text
			{
				get { return Body == null ? null : Encoding.UTF8.GetString(Body); }
			}
		}

		private class User
		{
			public string Id;
			public string SessionKey;
			public byte[] State;
			public string BaseHash;	// the last_hash of the save that made State
		}

		public const string DefaultAppConfigJson = "{\"host\":\"127.0.0.1\",\"logLevel\":0}";

		private readonly object m_Lock = new object();
		private readonly HttpListener m_Listener;
		private readonly Thread m_Thread;
		private readonly List<RecordedRequest> m_Requests = new List<RecordedRequest>();
		private readonly Dictionary<string, byte[]> m_Files = new Dictionary<string, byte[]>();
		private readonly Dictionary<string, int> m_Failures = new Dictionary<string, int>();
		private readonly Dictionary<string, User> m_UsersByDevice = new Dictionary<string, User>();
		private readonly Dictionary<string, User> m_UsersById = new Dictionary<string, User>();
		private int m_NextUserId = 1000;
		private readonly Dictionary<string, List<JObject>> m_ParseObjects = new Dictionary<string, List<JObject>>();

		private GameServerStandIn(HttpListener listener, int port)
		{
			m_Listener = listener;
			Port = port;
			BaseAddress = "http://127.0.0.1:" + port;
			AppConfigJson = DefaultAppConfigJson;
			Country = "US";
			ParseResults = new Dictionary<string, object>();
			m_Thread = new Thread(Serve) { IsBackground = true, Name = "GameServerStandIn" };
			m_Thread.Start();
		}

		/// <summary>Starts a server on 127.0.0.1 at a free port; BaseAddress is its address.</summary>
		public static GameServerStandIn Start()
		{
			for (int attempt = 0; ; attempt++)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try
				{
					listener.Start();
					return new GameServerStandIn(listener, port);
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (attempt >= 10)
					{
						throw;
					}
				}
			}
		}

		public string BaseAddress { get; private set; }

		public int Port { get; private set; }

		/// <summary>The app config the config CDN serves (null: 404).</summary>
		public string AppConfigJson { get; set; }

		/// <summary>The country the game server locates players in.</summary>
		public string Country { get; set; }

		/// <summary>What each Parse cloud function answers (by function name).</summary>
		public Dictionary<string, object> ParseResults { get; private set; }

		public List<RecordedRequest> Requests
		{
			get { lock (m_Lock) { return new List<RecordedRequest>(m_Requests); } }
		}

		public List<RecordedRequest> RequestsTo(string pathPrefix)
		{
			return Requests.FindAll(r => r.Path.StartsWith(pathPrefix, StringComparison.Ordinal));
		}

		public void PutFile(string path, byte[] content)
		{
			lock (m_Lock) { m_Files[path] = content; }
		}

		public void PutFile(string path, string content)
		{
			PutFile(path, Encoding.UTF8.GetBytes(content));
		}

		/// <summary>Makes the requests whose path starts with pathPrefix answer status (0: stop failing them).</summary>
		public void Fail(string pathPrefix, int status)
		{
			lock (m_Lock)
			{
				if (status == 0)
				{
					m_Failures.Remove(pathPrefix);
				}
				else
				{
					m_Failures[pathPrefix] = status;
				}
			}
		}

		/// <summary>The game state the user last saved (protobuf PlayerStateDTO), or null.</summary>
		public byte[] SavedState(string userId)
		{
			lock (m_Lock)
			{
				User user;
				return m_UsersById.TryGetValue(userId, out user) ? user.State : null;
			}
		}

		/// <summary>Keeps a game state for a user as if they had saved it (a user of another device when the id is new).</summary>
		public void PutState(string userId, byte[] state)
		{
			lock (m_Lock)
			{
				User user;
				if (!m_UsersById.TryGetValue(userId, out user))
				{
					user = new User { Id = userId, SessionKey = Guid.NewGuid().ToString("N") };
					m_UsersById[userId] = user;
				}
				user.State = state;
				user.BaseHash = null;
			}
		}

		public void Dispose()
		{
			Keep();
			try
			{
				m_Listener.Stop();
				m_Listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Serve()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_Listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			int status = 200;
			byte[] answer = new byte[0];
			string contentType = "application/json";
			try
			{
				RecordedRequest request = Record(context.Request);
				status = Answer(request, ref answer, ref contentType);
			}
			catch (Exception e)
			{
				status = 500;
				answer = Encoding.UTF8.GetBytes("{\"error\":\"" + e.Message.Replace("\"", "'") + "\"}");
			}
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = answer.Length;
				context.Response.OutputStream.Write(answer, 0, answer.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
			}
		}

		private RecordedRequest Record(HttpListenerRequest request)
		{
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo(body);
			RecordedRequest recorded = new RecordedRequest
			{
				Method = request.HttpMethod,
				Path = request.Url.AbsolutePath,
				Query = request.Url.Query,
				Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
				Body = body.ToArray(),
			};
			foreach (string key in request.Headers.AllKeys)
			{
				recorded.Headers[key] = request.Headers[key];
			}
			lock (m_Lock)
			{
				m_Requests.Add(recorded);
			}
			return recorded;
		}

		private int Answer(RecordedRequest request, ref byte[] answer, ref string contentType)
		{
			string path = request.Path;
			lock (m_Lock)
			{
				foreach (KeyValuePair<string, int> failure in m_Failures)
				{
					if (path.StartsWith(failure.Key, StringComparison.Ordinal))
					{
						answer = Encoding.UTF8.GetBytes("{\"error\":\"failing\"}");
						return failure.Value;
					}
				}
			}

			string[] parts = path.Trim('/').Split('/');
			if (parts.Length == 5 && parts[0] == "cdn" && parts[1] == "appconfig" && parts[4] == "entry" && request.Method == "GET")
			{
				string config = AppConfigJson;
				if (config == null)
				{
					return 404;
				}
				answer = Encoding.UTF8.GetBytes(config);
				return 200;
			}
			if (path == "/rest/user/login" && request.Method == "POST")
			{
				return Login(request, ref answer);
			}
			if (parts.Length == 4 && parts[0] == "rest" && parts[1] == "user" && parts[3] == "gamestate")
			{
				contentType = "application/x-protobuf";
				return GameState(request, parts[2], ref answer);
			}
			if (path == "/rest/leaderboard/scores" && request.Method == "POST")
			{
				contentType = "application/x-protobuf";
				return Scores(request, ref answer);
			}
			if (parts.Length == 3 && parts[0] == "parse" && parts[1] == "functions")
			{
				object result;
				ParseResults.TryGetValue(parts[2], out result);
				JObject json = new JObject();
				json["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result);
				answer = Encoding.UTF8.GetBytes(json.ToString());
				return 200;
			}
			if (parts.Length >= 3 && parts[0] == "parse" && parts[1] == "classes")
			{
				return ParseClass(request, request.Query, parts, ref answer);
			}
			if (path.StartsWith("/loggly/", StringComparison.Ordinal))
			{
				answer = Encoding.UTF8.GetBytes("{\"response\":\"ok\"}");
				return 200;
			}
			int advice = AnswerAdvice(request, parts, ref answer);
			if (advice != 0)
			{
				return advice;
			}
			int social = AnswerSocial(request, parts, ref answer);
			if (social != 0)
			{
				return social;
			}
			int wallet = AnswerWallet(request, parts, ref answer, ref contentType);
			if (wallet != 0)
			{
				return wallet;
			}
			lock (m_Lock)
			{
				byte[] file;
				if (request.Method == "GET" && m_Files.TryGetValue(path, out file))
				{
					contentType = "application/octet-stream";
					answer = file;
					return 200;
				}
			}
			return 404;
		}

		/// <summary>Keeps an object in a Parse class, as if the game or the service had stored it.</summary>
		public void PutParseObject(string className, string json)
		{
			lock (m_Lock)
			{
				JObject obj = JObject.Parse(json);
				if (obj["objectId"] == null)
				{
					obj["objectId"] = Guid.NewGuid().ToString("N");
				}
				ParseClassObjects(className).Add(obj);
			}
		}

		/// <summary>The objects of a Parse class (as JSON).</summary>
		public List<string> ParseObjects(string className)
		{
			lock (m_Lock)
			{
				return ParseClassObjects(className).ConvertAll(o => o.ToString());
			}
		}

		private List<JObject> ParseClassObjects(string className)
		{
			List<JObject> objects;
			if (!m_ParseObjects.TryGetValue(className, out objects))
			{
				objects = new List<JObject>();
				m_ParseObjects[className] = objects;
			}
			return objects;
		}

		private int ParseClass(RecordedRequest request, string query, string[] parts, ref byte[] answer)
		{
			lock (m_Lock)
			{
				List<JObject> objects = ParseClassObjects(parts[2]);
				JObject result = new JObject();
				if (request.Method == "GET")
				{
					JObject where = new JObject();
					string whereText = System.Web.HttpUtility.ParseQueryString(query ?? "")["where"];
					if (!string.IsNullOrEmpty(whereText))
					{
						where = JObject.Parse(whereText);
					}
					JArray results = new JArray();
					foreach (JObject obj in objects)
					{
						bool matches = true;
						foreach (KeyValuePair<string, JToken> condition in where)
						{
							matches &= JToken.DeepEquals(obj[condition.Key], condition.Value);
						}
						if (matches)
						{
							results.Add(obj.DeepClone());
						}
					}
					result["results"] = results;
				}
				else if (request.Method == "POST")
				{
					JObject obj = JObject.Parse(request.Text);
					obj["objectId"] = Guid.NewGuid().ToString("N");
					objects.Add(obj);
					result["objectId"] = obj["objectId"];
				}
				else if (request.Method == "PUT" && parts.Length == 4)
				{
					JObject stored = objects.Find(o => (string)o["objectId"] == parts[3]);
					if (stored == null)
					{
						return 404;
					}
					stored.Merge(JObject.Parse(request.Text));
					result["updatedAt"] = DateTime.UtcNow.ToString("o");
				}
				else
				{
					return 405;
				}
				answer = Encoding.UTF8.GetBytes(result.ToString());
				return 200;
			}
		}

		private int Login(RecordedRequest request, ref byte[] answer)
		{
			JObject body = JObject.Parse(request.Text);
			string deviceId = (string)body["deviceId"];
			if (string.IsNullOrEmpty(deviceId))
			{
				return 400;
			}
			User user;
			lock (m_Lock)
			{
				if (!m_UsersByDevice.TryGetValue(deviceId, out user))
				{
					user = new User { Id = (m_NextUserId++).ToString() };
					m_UsersByDevice[deviceId] = user;
					m_UsersById[user.Id] = user;
				}
				user.SessionKey = Guid.NewGuid().ToString("N");
			}
			JObject json = new JObject();
			json["userId"] = user.Id;
			json["sessionKey"] = user.SessionKey;
			json["country"] = Country;
			json["identities"] = IdentitiesOf(user.Id);
			answer = Encoding.UTF8.GetBytes(json.ToString());
			return 200;
		}

		private int Authorize(RecordedRequest request, string userId, out User user)
		{
			string headerUser;
			string sessionKey;
			request.Headers.TryGetValue("user_id", out headerUser);
			request.Headers.TryGetValue("session_key", out sessionKey);
			lock (m_Lock)
			{
				m_UsersById.TryGetValue(userId ?? headerUser ?? "", out user);
				User caller;
				if (headerUser == null || !m_UsersById.TryGetValue(headerUser, out caller) || caller.SessionKey != sessionKey)
				{
					return 401;
				}
			}
			return user == null ? 404 : 200;
		}

		private int GameState(RecordedRequest request, string userId, ref byte[] answer)
		{
			User user;
			int status = Authorize(request, userId, out user);
			if (status != 200)
			{
				return status;
			}
			lock (m_Lock)
			{
				switch (request.Method)
				{
					case "GET":
						answer = user.State ?? new byte[0];
						return 200;
					case "DELETE":
						user.State = null;
						return 200;
					case "POST":
						string lastHash;
						request.Headers.TryGetValue("last_hash", out lastHash);
						lastHash = lastHash ?? "";
						bool checksumOK = user.State == null || Md5(user.State) == lastHash || user.BaseHash == lastHash;
						MemoryStream response = new MemoryStream();
						Proto.WriteVarintField(response, 1, checksumOK ? 1UL : 0UL);
						if (checksumOK)
						{
							user.State = request.Body;
							user.BaseHash = lastHash;
						}
						else
						{
							Proto.WriteBytesField(response, 2, user.State);
						}
						answer = response.ToArray();
						return 200;
				}
			}
			return 405;
		}

		private int Scores(RecordedRequest request, ref byte[] answer)
		{
			User caller;
			int status = Authorize(request, null, out caller);
			if (status != 200)
			{
				return status;
			}
			MemoryStream response = new MemoryStream();
			foreach (Proto.Field asked in Proto.Read(request.Body))
			{
				if (asked.Number != 1)
				{
					continue;
				}
				string userId = Encoding.UTF8.GetString(asked.Bytes);
				byte[] state;
				lock (m_Lock)
				{
					User user;
					state = m_UsersById.TryGetValue(userId, out user) ? user.State : null;
				}
				if (state == null)
				{
					continue;
				}
				// PlayerScoresDTO: 1 UserId, 2 LevelHighScores (PlayerStateDTO's field 2), 3 PlayerProgress (PlayerStateDTO's field 12).
				MemoryStream scores = new MemoryStream();
				Proto.WriteBytesField(scores, 1, asked.Bytes);
				foreach (Proto.Field field in Proto.Read(state))
				{
					if (field.Number == 2)
					{
						scores.Write(field.Raw, 0, field.Raw.Length);
					}
					else if (field.Number == 12)
					{
						Proto.WriteBytesField(scores, 3, field.Bytes);
					}
				}
				Proto.WriteBytesField(response, 1, scores.ToArray());
			}
			answer = response.ToArray();
			return 200;
		}

		private static string Md5(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
			{
				StringBuilder hex = new StringBuilder();
				foreach (byte b in md5.ComputeHash(data))
				{
					hex.Append(b.ToString("x2"));
				}
				return hex.ToString();
			}
		}

		// The protobuf wire format, as far as the server reads and writes it.
		private static class Proto
		{
			public class Field
			{
				public int Number;
				public byte[] Bytes;
				public byte[] Raw;
			}

			public static List<Field> Read(byte[] data)
			{
				List<Field> fields = new List<Field>();
				int pos = 0;
				while (data != null && pos < data.Length)
				{
					int start = pos;
					ulong key = ReadVarint(data, ref pos);
					int wireType = (int)(key & 7);
					Field field = new Field { Number = (int)(key >> 3) };
					switch (wireType)
					{
						case 0:
							ReadVarint(data, ref pos);
							break;
						case 1:
							pos += 8;
							break;
						case 2:
							int length = (int)ReadVarint(data, ref pos);
							field.Bytes = new byte[length];
							Array.Copy(data, pos, field.Bytes, 0, length);
							pos += length;
							break;
						case 5:
							pos += 4;
							break;
						default:
							throw new InvalidDataException("Unsupported protobuf wire type " + wireType);
					}
					field.Raw = new byte[pos - start];
					Array.Copy(data, start, field.Raw, 0, field.Raw.Length);
					fields.Add(field);
				}
				return fields;
			}

			public static void WriteVarintField(Stream output, int number, ulong value)
			{
				WriteVarint(output, (ulong)(number << 3));
				WriteVarint(output, value);
			}

			public static void WriteBytesField(Stream output, int number, byte[] value)
			{
				WriteVarint(output, (ulong)((number << 3) | 2));
				WriteVarint(output, (ulong)value.Length);
				output.Write(value, 0, value.Length);
			}

			private static ulong ReadVarint(byte[] data, ref int pos)
			{
				ulong value = 0;
				for (int shift = 0; ; shift += 7)
				{
					byte b = data[pos++];
					value |= (ulong)(b & 0x7F) << shift;
					if ((b & 0x80) == 0)
					{
						return value;
					}
				}
			}

			private static void WriteVarint(Stream output, ulong value)
			{
				while (value >= 0x80)
				{
					output.WriteByte((byte)(value | 0x80));
					value >>= 7;
				}
				output.WriteByte((byte)value);
			}
		}
	}
}

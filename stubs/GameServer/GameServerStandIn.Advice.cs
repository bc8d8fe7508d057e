// Stand-in for the difficulty advice server (ConfigSettings.DDARequestEndpointURL) and the offline seed table's server
// (ConfigSettings.DDOfflineSeedEndpoint), part of the game servers' stand-in:
//   /dda/{platform}/seed.txt     GET   the seed table put there with PutFile (the host puts the shipped Resources/DDSeedTable.json):
//                                      for each level asset, "aa_n_dffclty" rows "dffclty_0000".. of [seed], hardest first
//   /advice/{platform}/{type}    POST  the game's advice request (JSON; its "state" names "current_level_name" and
//                                      "sum_fail_curr_level") -> {"govId","adviceParams":{"experimentVariant":"online",
//                                      "modelOutput":{"seed","tilefrag"}}} from the level's rows in that platform's seed table:
//                                      the middle row (count / 2), one row easier for each time the player failed the level (at
//                                      most the last); its difficulty is its place, 1 - row / count (as the game's offline choice
//                                      reads the table). A level the table lacks is advised "offline" (the game chooses itself).
using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		private int AnswerAdvice(RecordedRequest request, string[] parts, ref byte[] answer)
		{
			if (parts.Length != 3 || parts[0] != "advice")
			{
				return 0;
			}
			if (request.Method != "POST")
			{
				return 405;
			}
			JObject body = JObject.Parse(request.Text);
			JObject state = body["state"] as JObject ?? new JObject();
			byte[] table;
			lock (m_Lock)
			{
				m_Files.TryGetValue("/dda/" + parts[1] + "/seed.txt", out table);
			}
			JObject rows = table == null ? null : JObject.Parse(Encoding.UTF8.GetString(table))[(string)state["current_level_name"] ?? ""] as JObject;
			JObject advice = new JObject { { "experimentVariant", "offline" } };
			if (rows != null)
			{
				int count = (int)rows["aa_n_dffclty"];
				int row = Math.Min(count / 2 + ((int?)state["sum_fail_curr_level"] ?? 0), count - 1);
				advice["experimentVariant"] = "online";
				advice["modelOutput"] = new JObject { { "seed", rows["dffclty_" + row.ToString("D4")][0] }, { "tilefrag", 1f - row / (float)count } };
			}
			string govId = (string)body["govId"];
			JObject json = new JObject { { "govId", string.IsNullOrEmpty(govId) ? Guid.NewGuid().ToString("N") : govId }, { "adviceParams", advice } };
			answer = Encoding.UTF8.GetBytes(json.ToString());
			return 200;
		}
	}
}

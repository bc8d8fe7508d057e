// Stand-in for the difficulty advice server (the game's DDARequestEndpointURL, pointed here by the app config), part of the
// game servers' stand-in:
//   /advice/...   POST  a difficulty advice request (JSON) -> AdviceJson, as set by a test (404 while it is null)
// The offline seed table (DDOfflineSeedEndpoint) is a plain file: PutFile it.
using System.Text;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		/// <summary>The advice the advice server answers (null: it answers 404, as an unreachable advice server).</summary>
		public string AdviceJson { get; set; }

		private int AnswerAdvice(RecordedRequest request, string[] parts, ref byte[] answer)
		{
			if (parts.Length == 0 || parts[0] != "advice")
			{
				return 0;
			}
			if (request.Method != "POST")
			{
				return 405;
			}
			string advice = AdviceJson;
			if (advice == null)
			{
				return 404;
			}
			answer = Encoding.UTF8.GetBytes(advice);
			return 200;
		}
	}
}

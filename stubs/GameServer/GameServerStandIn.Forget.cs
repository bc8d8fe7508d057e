// Stand-in for the game's own servers: a test's fresh start (part of the game servers' stand-in, see GameServerStandIn.cs).
namespace GameServer
{
	public partial class GameServerStandIn
	{
		/// <summary>Forgets what earlier tests set and sent (recorded requests, failures, files, app config, Parse
		/// objects and answers, linked accounts, inbox); the players it knows stay, each on their own device.</summary>
		public void Forget()
		{
			lock (m_Lock)
			{
				m_Requests.Clear();
				m_Failures.Clear();
				m_Files.Clear();
				m_ParseObjects.Clear();
				m_Identities.Clear();
				m_Inbox.Clear();
			}
			ParseResults.Clear();
			AppConfigJson = DefaultAppConfigJson;
			Country = "US";
			WalletUnavailable = false;
		}
	}
}

using leash.core.logging;

namespace leash.game.ai
{
	/// <summary>
	/// The log of the AI players (the puzzle's simulation).
	/// </summary>
	public static class AILog
	{
		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.AI, "AI");

		public static void Info(string method, string format, params object[] args)
		{
			s_Log.Info(method, format, args);
		}

		public static void Warning(string method, string format, params object[] args)
		{
			s_Log.Warning(method, format, args);
		}

		public static void Error(string method, string format, params object[] args)
		{
			s_Log.Error(method, format, args);
		}
	}
}

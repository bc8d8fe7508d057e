using leash.core.logging;

namespace zUnity
{
	/// <summary>
	/// The debug log of the game's glue code: a message and its format arguments.
	/// </summary>
	public static class MyDebug
	{
		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "MyDebug");

		public static void Info(string format, params object[] args)
		{
			s_Log.Info("MyDebug", format, args);
		}

		public static void Warning(string format, params object[] args)
		{
			s_Log.Warning("MyDebug", format, args);
		}

		public static void Error(string format, params object[] args)
		{
			s_Log.Error("MyDebug", format, args);
		}
	}
}

/*
 * Log sink that takes events, with setters for environment and user id, plus shutdown.
 */
namespace leash.core.logging
{
	public interface ILogger
	{
		void Log(LogEvent logEvent);
		void SetEnv(string env);
		void SetUserID(string userID);
		void Shutdown();
	}
}

/*
 * Forwards log events to the native layer with their level and message, skipping the Unity group;
 * environment and user ID updates through ILogger go to the class's own SetEnv and SetUserID.
 */
using UnityEngine;

using leash.core.native;

namespace leash.core.logging
{
    public class PlatformLogger : BasicLogger, ILogger
    {
        public void Shutdown() {}

        public void Log(LogEvent logEvent)
        {
            // Send logging to native unless it's Unity logging
            if (logEvent.LogGroup != LogGroups.Unity)
            {
                Native.Log(logEvent.LogLevel, logEvent.Message);
            }
        }

        void ILogger.SetEnv(string env)
        {
            SetEnv(env);
        }

        void ILogger.SetUserID(string userID)
        {
            SetUserID(userID);
        }
    }
}

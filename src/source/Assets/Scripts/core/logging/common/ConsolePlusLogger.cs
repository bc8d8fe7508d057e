/*
 * Sends each log event to the Android system log after two hooks. Log first asks every delegate in
 * ShouldProcessLogEvent and stops if any says no. It then raises DidReceiveLogEvent and renders
 * the event with LogEvent.ToString. Next it maps the level to a one-letter android.util.Log method
 * name and queues the native call on the main thread through Samite.DispatchToMainThread. The
 * explicit ILogger members forward to the BasicLogger methods of the same name.
 */
using System;
using UnityEngine;
using leash.core.debug;

namespace leash.core.logging
{
    public class ConsolePlusLogger : BasicLogger, ILogger
    {
        /// <summary>
        /// Callback that users can register to that will be called every time a LogEvent is received by this logger.
        /// </summary>
        public static event Action<LogEvent> DidReceiveLogEvent;
        /// <summary>
        /// Starts as a filter that accepts everything. Delegates combined with += each get a vote,
        /// and setting it to null turns filtering off.
        /// </summary>
        public static Func<LogEvent, bool> ShouldProcessLogEvent = (LogEvent logEvent) =>
            {
                return true;
            };

        public ConsolePlusLogger()
        {
        }

        #region Interface

        public void Shutdown()
        {
        }

        #endregion

        public void Log(LogEvent logEvent)
        {
            if (ShouldProcessLogEvent != null)
            {
                // Calling a multicast Func directly returns only the last delegate's result, so
                // each one is run on its own. The first false also keeps the event from
                // DidReceiveLogEvent subscribers.
                foreach (Func<LogEvent, bool> shouldProcessLogEvent in ShouldProcessLogEvent.GetInvocationList())
                {
                    if (!shouldProcessLogEvent(logEvent))
                    {
                        return;
                    }
                }
            }

            if (DidReceiveLogEvent != null)
            {
                DidReceiveLogEvent(logEvent);
            }

            string strOutput = logEvent.ToString();
            // The letter names the static Log method called below, so Warning gives "w" and calls
            // Log.w(tag, message).
            string logLevel = "d";
            switch (logEvent.LogLevel)
            {
                case LogLevel.Error:
                    logLevel = "e";
                    break;
                case LogLevel.Warning:
                    logLevel = "w";
                    break;
                case LogLevel.Info:
                    logLevel = "i";
                    break;
                case LogLevel.Debug:
                    logLevel = "d";
                    break;
                case LogLevel.Verbose:
                    logLevel = "v";
                    break;
                
                
                default:
                    throw new NotImplementedException("Encountered unhandled log level.");
            }
            
            // Only the level letter and the rendered string are captured, so the deferred call
            // does not read the event again.
            Samite.DispatchToMainThread(
                () =>
                {
                    using (var unityPlayer = new AndroidJavaClass("android.util.Log"))
                    {
                        unityPlayer.CallStatic<int>(logLevel,"Pets", strOutput);			
                    }
                }
            );
        }
        
        //ILogger
        void ILogger.SetEnv (string env)
		{
			SetEnv(env);
		}
		void ILogger.SetUserID (string userID)
		{
			SetUserID(userID);
		}
    }
}

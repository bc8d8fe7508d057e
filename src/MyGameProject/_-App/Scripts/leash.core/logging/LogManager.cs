using System;
using System.Collections.Generic;
using UnityEngine;
using leash.core.config;
using leash.core.debug;
using leash.core.time;

namespace leash.core.logging
{
    /// <summary>
    /// Central hub for logging events and logger construction.
    /// </summary>
    public class LogManager : Singleton<LogManager>
    {
        public LogManager()
        {
            m_Loggers = new List<ILogger>();
            m_OptionalLoggers = new Dictionary<Type, ILogger>();
        }

        /// <summary>
        /// Sets the current development environment for active loggers.
        /// </summary>
        /// <param name="env">The new development environment.</param>
        public void SetEnv(string env)
        {
            m_Env = env;
            ForEachLogger(SetLoggerEnv, env);
        }

        /// <summary>
        /// Sets the current user ID for active loggers.
        /// </summary>
        /// <param name="userId">The new user ID.</param>
        public void SetUserId(string userId)
        {
            m_UserID = userId;
            ForEachLogger(SetLoggerUserID, userId);
        }

        /// <summary>
        /// Retrieves a specific logger by type.
        /// Returns null if no logger of the specified type is present.
        /// </summary>
        /// <typeparam name="T">The type of logger to retrieve.</typeparam>
        /// <returns>The retrieved logger, or null if no logger was found.</returns>
        public ILogger GetLogger<T>()
        {
            ILogger result = null;
            // Matches the exact runtime type only, so subclasses of T are not found. Add keeps at
            // most one logger per type, so at most one match exists.
            for (int iIndex = 0; iIndex < m_Loggers.Count; ++iIndex)
            {
                if (m_Loggers[iIndex].GetType() == typeof(T))
                {
                    result = m_Loggers[iIndex];
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a Logger to the LogManager's list of Loggers.
        /// Will replace the Logger if one already exists.
        /// </summary>
        /// <param name="logger"></param>
        public void Add(ILogger logger)
        {
            // Pushes the current env and user ID to the new logger so it does not miss values set
            // before it was added.
            SetupLogger(logger);
            lock (m_Lock)
            {
                // Any existing logger of the same type is disposed and dropped first. The lock is
                // re-entrant, so Remove taking it again is fine.
                Remove(logger.GetType());
                m_Loggers.Add(logger);
            }
        }

        /// <summary>
        /// Adds an optional Logger to the LogManager's list of optional loggers.
        /// Will replace the Logger if one already exists.
        /// </summary>
        /// <param name="logger"></param>
        public void AddOptional(ILogger logger)
        {
            SetupLogger(logger);
            Type loggerType = logger.GetType();
            // Dictionary.Add throws on a duplicate key, so the old entry must go first.
            RemoveOptional(loggerType);
            m_OptionalLoggers.Add(loggerType, logger);
        }

        /// <summary>
        /// Removes the Logger of the specified type, disposing it if it is Disposable.
        /// </summary>
        /// <param name="loggerType">Type of Logger to remove</param>
        public void Remove(Type loggerType)
        {
            lock (m_Lock)
            {
                // The loop returns right after RemoveAt, so the cached count is never used once
                // the list has shrunk.
                for (int iIndex = 0, iIndexMax = m_Loggers.Count; iIndex < iIndexMax; ++iIndex)
                {
                    ILogger oldLogger = m_Loggers[iIndex];
                    if (oldLogger.GetType() == loggerType)
                    {
                        // Disposal happens before removal, so the logger is still listed while it
                        // disposes.
                        MaybeDispose(oldLogger);
                        m_Loggers.RemoveAt(iIndex);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the optional Logger of the specified type, disposing it if it is Disposable.
        /// </summary>
        /// <param name="loggerType">Type of Logger to remove</param>
        public void RemoveOptional(Type loggerType)
        {
            ILogger oldLogger;
            if (m_OptionalLoggers.TryGetValue(loggerType, out oldLogger))
            {
                MaybeDispose(oldLogger);
                m_OptionalLoggers.Remove(loggerType);
            }
        }

        /// <summary>
        /// Checks if a logger was already added.
        /// </summary>
        /// <param name="loggerType">Type of Logger to check</param>
        public bool HasLogger(Type loggerType)
        {
            for (int iIndex = 0; iIndex < m_Loggers.Count; ++iIndex)
            {
                if (m_Loggers[iIndex].GetType() == loggerType)
                {
                    return true;
                }
            }

            // Looks in the main list and then the optional loggers, so either kind counts.
            return m_OptionalLoggers.ContainsKey(loggerType);
        }

        /// <summary>
        /// If Initialized, will output given LogEvent to all Loggers added to the LogManager
        /// with any additional Loggers passed to it.
        /// Otherwise, it will be added to the pending list.
        /// </summary>
        /// <param name="logEvent"></param>
        /// <param name="additionalLoggerTypes"></param>
        public void OutputLogEvent(LogEvent logEvent, List<Type> additionalLoggerTypes)
        {
            lock (m_Lock)
            {
                // Before Setup, events are queued rather than dropped. Holding the lock means an
                // event cannot slip out ahead of the queued ones while Setup flushes them.
                if (!m_Initialized)
                {
                    AddPendingEvent(logEvent, additionalLoggerTypes);
                    return;
                }

                ActuallyOutputLogEvent(logEvent, additionalLoggerTypes);
            }
        }

        /// <summary>
        /// Setup the log manager with our parsed log flags
        /// </summary>
        public void Setup(LogFlags flags)
        {
            // Unsubscribes first so a later config Initialized event does not run setup a second
            // time, whichever path called Setup.
            ConfigSettings.Initialized -= HandleConfigLoaded;

            lock (m_Lock)
            {
                m_LogFlags = flags;

                // Must be set before the flush. ActuallyOutputLogEvent's level check then uses the
                // new flags instead of the pre-init "log everything" rule.
                m_Initialized = true;

                // Go through all of the pending events that have happened before Awake
                if (m_PendingEvents != null)
                {
                    for (int iIndex = 0, iIndexMax = m_PendingEvents.Count; iIndex < iIndexMax; ++iIndex)
                    {
                        PendingLogEvent pendingLogEvent = m_PendingEvents[iIndex];
                        // Queued events keep their optional logger types as a copied array, so
                        // they pass null for the list.
                        ActuallyOutputLogEvent(pendingLogEvent.Event, null, pendingLogEvent.OptionalLoggers);
                    }

                    // Once initialized, AddPendingEvent is never reached again, so the queue is
                    // not rebuilt.
                    m_PendingEvents = null;
                }
            }
        }

        /// <summary>
        /// Enables (or disables) reading Unity log events.
        /// Note this needs to be called on the main thread.
        /// </summary>
        /// <param name="enable">True to read, false to stop reading.</param>
        public void EnableUnityLogEvents(bool enable)
        {
            if (enable)
            {
                // The flag is static, so the handler is subscribed at most once across instances.
                if (!s_bReadingUnityEvents)
                {
                    s_bReadingUnityEvents = true;
                    Application.logMessageReceivedThreaded += HandleUnityLogEvent;
                }
            }
            else
            {
                if (s_bReadingUnityEvents)
                {
                    s_bReadingUnityEvents = false;
                    Application.logMessageReceivedThreaded -= HandleUnityLogEvent;
                }
            }
        }

        public static void SetupFromLogFlags(LogFlags flags)
        {
            LogManager logManager = LogManager.Instance;

            // Selectively add loggers based on the flags we got
            logManager.Remove(typeof(PlatformLogger));
            logManager.Remove(typeof(ConsolePlusLogger));
            logManager.Remove(typeof(LogglyLogger));
            
            // Each check requires all bits of that flag to be set.
            if ((flags & LogFlags.LogUsePlatform) == LogFlags.LogUsePlatform)
            {
                logManager.Add(new PlatformLogger());
            }       
            if ((flags & LogFlags.LogUseConsolePlus) == LogFlags.LogUseConsolePlus)
            {
                logManager.Add(new ConsolePlusLogger());
            }
            if ((flags & LogFlags.LogUseLoggly) == LogFlags.LogUseLoggly)
            {
                logManager.Add(new LogglyLogger());
            }

            // Now that we have our loggers, setup the log manager
            logManager.Setup(flags);
        }

        protected override void InitSingleton()
        {
            base.InitSingleton();

            // If config is not ready, setup waits for its Initialized event; otherwise it runs
            // now.
            if (!ConfigSettings.IsInitialized)
            {
                ConfigSettings.Initialized += HandleConfigLoaded;
            }
            else
            {
                HandleConfigLoaded();
            }
        }

        private void HandleConfigLoaded()
        {
            SetupFromLogFlags(( LogFlags ) ConfigSettings.LoggingFlags);
        }

        /// <summary>
        /// Unity can raise this callback on any thread; OutputLogEvent takes the lock.
        /// </summary>
        private void HandleUnityLogEvent(string strMessage, string strStackTrace, LogType eLogType)
        {
            LogLevel eLogLevel;
            switch (eLogType)
            {
                case LogType.Log:
                    // Plain Unity logs map to Debug, so they pass only when debug level is
                    // enabled.
                    eLogLevel = LogLevel.Debug;
                    break;
                case LogType.Error:
                case LogType.Exception:
                case LogType.Assert:
                    eLogLevel = LogLevel.Error;
                    break;
                case LogType.Warning:
                    eLogLevel = LogLevel.Warning;
                    break;
                default:
                    // Any Unity log type not listed above throws.
                    throw new System.NotImplementedException("Encountered unhandled Unity log type.");
            }

            if (IsLogged(eLogLevel))
            {
                StackTrace stackTrace;
                ParseUnityStackTrace(strStackTrace, out stackTrace);

                // Stack trace contains no line information, so we'll need to process these on a level above this.
                if (eLogType == LogType.Exception || eLogType == LogType.Assert)
                {
                    strMessage += "\n";
                    strMessage += strStackTrace;
                }

                var unityEvent = new LogEvent(LogGroups.Unity, strMessage, null, stackTrace, eLogLevel, AppTime.Now, ErrorType.Gameplay, null);
                OutputLogEvent(unityEvent, null);
            }
        }
        private void ParseUnityStackTrace(string strStackTrace, out StackTrace stackTrace)
        {
            // Always returns null; events carry no parsed stack trace.
            stackTrace = null;
        }

        private static void MaybeDispose(ILogger logger)
        {
            IDisposable loggerDisposal = logger as IDisposable;
            if (loggerDisposal != null)
            {
                loggerDisposal.Dispose();
            }
        }

        private void AddPendingEvent(LogEvent e, List<Type> additionalLoggerTypes)
        {
            if (m_PendingEvents == null)
            {
                // Allocated lazily, so nothing is created if Setup runs before any event arrives.
                m_PendingEvents = new List<PendingLogEvent>(16);
            }

            PendingLogEvent pendingEvent = default(PendingLogEvent);
            pendingEvent.Event = e;

            if ( additionalLoggerTypes != null )
            {
                // NOTE: we need to be careful, too, as this list is actually pooled in certain circumstances
                pendingEvent.OptionalLoggers = additionalLoggerTypes.ToArray();
            }

            m_PendingEvents.Add(pendingEvent);
        }

        private void ActuallyOutputLogEvent(LogEvent logEvent, List<Type> optionalLoggerTypes, Type [] moreOptionalLoggerTypes = null )
        {
            // Events filtered out by level reach neither analytics nor any logger.
            if (!IsLogged(logEvent.LogLevel))
            {
                return;
            }
            OutputToAnalytics(logEvent);
            OutputToLoggers(logEvent, optionalLoggerTypes, moreOptionalLoggerTypes);
        }

        private void OutputToAnalytics(LogEvent logEvent)
        {
            // Errors go to analytics whether or not any logger is registered.
            if (logEvent.LogLevel == LogLevel.Error)
            {
                if (logEvent.ErrorType == ErrorType.Connectivity)
                {
                    AnalyticsService.LogEvent_ConnectivityError(logEvent.Scope, logEvent.Message);
                }
                else
                {
                    AnalyticsService.LogEvent_GameplayError(logEvent.Scope, logEvent.Message);
                }
            }
        }

        private void OutputToLoggers(LogEvent logEvent, List<Type> optionalLoggerTypes, Type[] moreOptionalLoggerTypes)
        {
            for (int iIndex = 0, iIndexMax = m_Loggers.Count; iIndex < iIndexMax; ++iIndex)
            {
                m_Loggers[iIndex].Log(logEvent);
            }

            // Optional loggers receive only events that name their type. The live list takes
            // precedence over the array that pending events carry.
            if ( optionalLoggerTypes != null )
            {
                for ( int iIndex = 0, iIndexMax = optionalLoggerTypes.Count; iIndex < iIndexMax; ++iIndex )
                {
                    ILogger optionalLogger;
                    if ( m_OptionalLoggers.TryGetValue( optionalLoggerTypes[ iIndex ], out optionalLogger ) )
                    {
                        optionalLogger.Log( logEvent );
                    }
                }
            }
            else if (moreOptionalLoggerTypes != null)
            {
                for (int iIndex = 0, iIndexMax = moreOptionalLoggerTypes.Length; iIndex < iIndexMax; ++iIndex)
                {
                    ILogger optionalLogger;
                    if (m_OptionalLoggers.TryGetValue(moreOptionalLoggerTypes[iIndex], out optionalLogger))
                    {
                        optionalLogger.Log(logEvent);
                    }
                }
            }
        }

        private static void SetLoggerEnv(ILogger logger, string env)
        {
            logger.SetEnv(env);
        }

        private static void SetLoggerUserID(ILogger logger, string userID)
        {
            logger.SetUserID(userID);
        }

        private void ForEachLogger(Action<ILogger, string> action, string value)
        {
            for (int iIndex = 0, iIndexMax = m_Loggers.Count; iIndex < iIndexMax; ++iIndex)
            {
                action(m_Loggers[iIndex], value);
            }
            // Optional loggers receive env and user ID changes too.
            var optionalIter = m_OptionalLoggers.GetEnumerator();
            while(optionalIter.MoveNext())
            {
                action(optionalIter.Current.Value, value);
            }
        }

        private void SetupLogger(ILogger logger)
        {
            // Both values are null until SetEnv or SetUserId has been called.
            logger.SetEnv(m_Env);
            logger.SetUserID(m_UserID);
        }

        /// <returns>True if all of the given Flags are logged.</returns>
        public bool IsLogged(LogFlags flags)
        {
            // Before Setup, every check passes so nothing is filtered out of the pending queue.
            if (!m_Initialized)
            {
                return true;
            }
            // Every given bit must be enabled. Example: with Error|Warning set, asking for
            // Error|Info returns false.
            return (m_LogFlags & flags) == flags;
        }

        private bool IsLogged(LogLevel logLevel)
        {
            // Any level not listed falls through with LogFlags.None.
            LogFlags logFlag = LogFlags.None;
            switch (logLevel)
            {
                case LogLevel.Error:
                    logFlag = LogFlags.LogLevelError;
                    break;
                case LogLevel.Warning:
                    logFlag = LogFlags.LogLevelWarning;
                    break;
                case LogLevel.Info:
                    logFlag = LogFlags.LogLevelInfo;
                    break;
                case LogLevel.Debug:
                    logFlag = LogFlags.LogLevelDebug;
                    break;
                case LogLevel.Verbose:
                    logFlag = LogFlags.LogLevelVerbose;
                    break;
            }
            return IsLogged(logFlag);
        }

        private struct PendingLogEvent
        {
            public LogEvent Event;
            public Type[] OptionalLoggers;
        }

        private static bool s_bReadingUnityEvents;

        private readonly object m_Lock = new object();
        private bool m_Initialized;
        private List<ILogger> m_Loggers;
        private Dictionary<Type, ILogger> m_OptionalLoggers;
        private LogFlags m_LogFlags;
        private List<PendingLogEvent> m_PendingEvents;
        private string m_UserID;
        private string m_Env;
    }
}

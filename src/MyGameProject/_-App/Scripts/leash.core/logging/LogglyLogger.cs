/*
 * Queues log events in a capped static list and, at most once per configured interval, hands the
 * whole batch to a worker thread. That thread filters the batch, turns each surviving event into
 * one JSON line enriched with app, device, user and country fields, and posts it over HTTP from
 * the main thread. A static enabled flag gates sending; the kill switch, a saved PlayerPrefs key
 * and a user-ID based sampling after sign-in turn it on and off. Enable and Disable also write the
 * persisted logging flags that LogManager reads when deciding whether to create this logger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using leash.core.config;
using leash.core.config.model;
using leash.core.location;
using leash.core.killswitches;
using leash.core.network;
using leash.core.time;
using leash.core.subsystems;

namespace leash.core.logging
{
    public class LogglyLogger : ILogger
    {
        #region Constants

        private const string kKillSwitchPlayerPrefsKey = "KillSwitchPlayerPrefsKey";
        private const string kDefaultEnv = "dev";
        private const string kToken = "YOUR_LOGGLY_TOKEN";
        private const string kUriFormat = "http://logs-01.loggly.com/bulk/{0}/tag/{1}";
        /// <summary>
        /// Milliseconds between batches, compared against TimeManager time in Log; the
        /// LogglyProcessInterval config value overrides it.
        /// </summary>
        private const int kDefaultProcessInterval = 3000;
        /// <summary>
        /// Events that arrive while this many are already queued are dropped without notice.
        /// </summary>
        private const int kMaxEventsPending = 1000;
        private const int kDefaultDau = 100;
        private const string kUnknownCountryCode = "ZZ";
        private const int kMaxEventsError = 1000;
        private const int kMaxEventsWarning = 2000;
        private const int kMaxEventsInfo = 10000;
        /// <summary>
        /// Debug and Verbose default to a cap of zero, which the check in IsLogEventAdded never
        /// passes, so those levels are sent only if config raises their caps.
        /// </summary>
        private const int kMaxEventsDebug = 0;
        private const int kMaxEventsVerbose = 0;
        /// <summary>
        /// Fraction of the DAU buckets that opt in; see DetermineLogglyOptIn.
        /// </summary>
        private const float kDauOptInPercent = 0.5f;

        #endregion

        private static LogEmitter s_Log;
        private string m_Uri;
        private string m_LogglyToken;
        private double m_LastProcessTime;
        private string m_Platform;
        private static bool s_IsEnabled;
        private readonly List<LogFilter> m_Filters = new List<LogFilter>();
        /// <summary>
        /// The queue, counters and enabled flag are static, so every instance shares them, and they
        /// persist when LogManager replaces this logger with a new one.
        /// </summary>
        private static readonly List<LogEvent> s_LogEvents;
        /// <summary>
        /// Both arrays have 5 slots and are indexed by (int)LogLevel, so every level that reaches
        /// them must cast below 5; SetLoggerDefaults refreshes only the caps, never the counts.
        /// </summary>
        private static readonly int[] s_LogEventLevelCounts;
        private static readonly int[] s_LogEventLevelMax;
        private int m_processInterval;
        /// <summary>
        /// Read outside the lock in Log and ProcessLogEvents as a cheap early check; the lock
        /// guards the list itself.
        /// </summary>
        private static volatile bool s_QueueEmpty;

        public LogglyLogger()
        {
            // Starting the clock now makes the first batch wait a full interval after
            // construction.
            m_LastProcessTime = TimeManager.Instance.TimeInMilliseconds;

            SetLoggerDefaults();

            // When log flags are not yet available, the filters stay empty until
            // AppConfigLoadedEvent calls InitFilters.
            if (GAEHelper.HasLogFlags)
            {
                InitFilters();
            }

            // Listen for events
            ZEventSystem.AddListener<AuthenticationSuccessEvent>(OnAuthenticationSuccess);
            ZEventSystem.AddListener<AppConfigLoadedEvent>(OnAppConfigLoadedEvent);

            // Build some dynamic attributes for loggly
            DeviceModel = SystemInfo.deviceModel;
            DeviceMemory = SystemInfo.systemMemorySize;
            Platform = GetPlatformName();
            AppName = ConfigSettings.AppName;
            AppVersion = RenrobexPlugin.Instance.getBundleVersion();
            Env = kDefaultEnv;

            // Runs last, so a persisted kill switch turns sending off before any batch can be
            // processed.
            InitKillSwitch();
        }

        static LogglyLogger()
        {
            s_Log = new LogEmitter(LogGroups.App, "LogglyLogger").WithoutLogger(typeof(LogglyLogger));

            s_IsEnabled = true;

            s_LogEvents = new List<LogEvent>();
            s_LogEventLevelCounts = new int[5];
            s_LogEventLevelMax = new int[5];

            s_QueueEmpty = true;
        }

        #region Dynamic Loggly Attributes

        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string Env { get; private set; }
        public string Platform { get; set; }
        public string DeviceModel { get; set; }
        public int DeviceMemory { get; set; }
        public string UserId { get; private set; }

        /// <summary>
        /// Returns the value of the currently geolocated country
        /// </summary>
        public string Country
        {
            get
            {
                ILocationManager locationManager = SubsystemContainerSingleton<GameSystems>.Get<ILocationManager>();
                // Evaluated per event on the worker thread while the batch is built, so the
                // country reflects the location known at send time, not at log time.
                if (locationManager != null)
                {
                    return locationManager.GetGeoLocatedCountry();
                }

                return kUnknownCountryCode;
            }
        }
        #endregion

        public void Log(LogEvent logEvent)
        {
            lock (s_LogEvents)
            {
                if (s_LogEvents.Count < kMaxEventsPending)
                {
                    s_LogEvents.Add(logEvent);
                    s_QueueEmpty = false;
                }
            }

            // The interval is checked only here, so queued events wait for a later Log call after
            // the interval has passed; the timestamp resets when work is scheduled, not when it
            // finishes.
            if (!s_QueueEmpty && TimeManager.Instance.TimeInMilliseconds - m_LastProcessTime > m_processInterval)
            {
                Samite.ExecuteOnWorkerThread(ProcessLogEvents);
                m_LastProcessTime = TimeManager.Instance.TimeInMilliseconds;
            }
        }

        public void SetEnv(string env)
        {
            Env = env;
        }

        public void SetUserID(string userId)
        {
            UserId = userId;
        }

        public void Shutdown()
        {
        }

        private bool IsLogEventAdded(LogEvent logEvent)
        {
            if (!s_IsEnabled)
            {
                return false;
            }

            // Verify we haven't hit the cap for this Event LogLevel
            LogLevel logLevel = logEvent.LogLevel;

            bool isAdded = logLevel != LogLevel.None;
            int logLevelInt = (int) logLevel;
            // The level's counter is incremented before the comparison, even for events that the
            // filters later reject; with the default Error cap of 1000, events counted 1 through
            // 999 pass.
            isAdded &= ++s_LogEventLevelCounts[logLevelInt] < s_LogEventLevelMax[logLevelInt];

            // Apply log filters
            if (isAdded && m_Filters != null)
            {
                bool excludeHasMatch = false;
                bool excludeHasNoMatch = false;
                for (int i = 0; i < m_Filters.Count; i++)
                {
                    bool isExclude = m_Filters[i].Exclude;
                    bool isFiltered = m_Filters[i].IsFiltered(logEvent);
                    excludeHasMatch |= isFiltered && isExclude;
                    excludeHasNoMatch |= !isFiltered && !isExclude;
                }

                // By default we always include so if we had false match on include block it
                isAdded &= excludeHasMatch ? excludeHasNoMatch : true;
            }
            return isAdded;
        }

        private void OnAuthenticationSuccess(AuthenticationSuccessEvent e)
        {
            // The session's user ID replaces any value set earlier through SetUserID.
            UserId = Authentication.Session.UserID;

            // Unsubscribing means the sign-in handling runs only once per instance.
            ZEventSystem.RemoveListener<AuthenticationSuccessEvent>(OnAuthenticationSuccess);

            // Reset logger defaults in case we updated our config
            SetLoggerDefaults();

            // Determine the loggly Opt-In status based on the custom DAU config percent and our UserId
            DetermineLogglyOptIn();
        }

        private void DetermineLogglyOptIn()
        {
            int DAU = Config.getValue("LogglyDau", kDefaultDau);
            float optInPercent = Config.getValue("LogglyDauOptInPercent", kDauOptInPercent);

            long customerId;
            if (long.TryParse(Authentication.Session.UserID, out customerId))
            {
                // Buckets the numeric user ID by DAU and opts in the lower share: with DAU 100 and
                // 0.5, user 1234 gives a remainder of 34, which is below 50, so the user opts in.
                bool optIn = (customerId % DAU < DAU * optInPercent);

                s_Log.Info("DetermineLogglyOptIn", "optIn: {0}", optIn);

                if (optIn)
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
            else
            {
                // A user ID that does not parse as a long disables sending.
                s_Log.Warning("DetermineLogglyOptIn", "Could not parse UserId: '{0}' into a long", Authentication.Session.UserID);
                Disable();
            }
        }

        /// <summary>
        /// Reads the token, interval and per-level caps from config, falling back to the constants;
        /// it runs at construction and again after sign-in so newer config values take effect.
        /// </summary>
        private void SetLoggerDefaults()
        {
            m_LogglyToken = Config.getValue("LogglyToken", kToken);
            m_processInterval = Config.getValue("LogglyProcessInterval", kDefaultProcessInterval);
            s_LogEventLevelMax[(int) LogLevel.Error] = Config.getValue("LogglyMaxEventsError", kMaxEventsError);
            s_LogEventLevelMax[(int) LogLevel.Warning] = Config.getValue("LogglyMaxEventsWarning", kMaxEventsWarning);
            s_LogEventLevelMax[(int) LogLevel.Info] = Config.getValue("LogglyMaxEventsInfo", kMaxEventsInfo);
            s_LogEventLevelMax[(int) LogLevel.Debug] = Config.getValue("LogglyMaxEventsDebug", kMaxEventsDebug);
            s_LogEventLevelMax[(int) LogLevel.Verbose] = Config.getValue("LogglyMaxEventsVerbose", kMaxEventsVerbose);
        }

        private void InitKillSwitch()
        {
            // If we got the info from Playerprefs to turn the logger off do so.
            if (PlayerPrefs.HasKey(kKillSwitchPlayerPrefsKey))
            {
                Disable();
            }

            // Listen for kill switch updates
            ZEventSystem.AddListener<KillSwitchesUpdatedEvent>(OnKillSwitchesUpdatedEvent);
        }

        private void InitFilters()
        {
            // Clearing first lets a config reload replace the filter set instead of appending to
            // it.
            m_Filters.Clear();

            if (GAEHelper.AppConfig != null && GAEHelper.AppConfig.logFilterInfos != null)
            {
                for (int i = 0; i < GAEHelper.AppConfig.logFilterInfos.Count; i++)
                {
                    LogFilter logFilter = new LogFilter();

                    var logFilterInfo = GAEHelper.AppConfig.logFilterInfos[i];
                    // A level of zero or less leaves the filter's level unset.
                    if (logFilterInfo.Level > 0)
                    {
                        logFilter.Level = (LogLevel) logFilterInfo.Level;
                    }

                    if (!String.IsNullOrEmpty(logFilterInfo.Message))
                    {
                        logFilter.Message(logFilterInfo.Message);
                    }

                    logFilter.Exclude = logFilterInfo.Exclude;

                    m_Filters.Add(logFilter);
                }
            }
        }

        private void OnKillSwitchesUpdatedEvent(KillSwitchesUpdatedEvent e)
        {
            // Each kill switch update sets the state outright, so it can override the earlier DAU
            // sampling in either direction.
            if (KillSwitchManager.Instance.IsKillSwitchPresent(KillSwitch.LOGGLY))
            {
                Disable();
            }
            else
            {
                Enable();
            }
        }

        private void OnAppConfigLoadedEvent(AppConfigLoadedEvent e)
        {
            InitFilters();
        }

        private void Enable()
        {
            s_IsEnabled = true;

            // Enable the logger in the current persisted flags
            LogFlags flags = (LogFlags) ConfigSettings.LoggingFlags;
            // Persisting the flag means that LogManager.SetupFromLogFlags adds this logger again
            // on its next config load.
            flags |= LogFlags.LogUseLoggly;
            ConfigSettings.LoggingFlags = (int) flags;

            // Clear the Playerprefs flag
            PlayerPrefs.DeleteKey(kKillSwitchPlayerPrefsKey);
        }

        private void Disable()
        {
            s_IsEnabled = false;

            // Disable the logger in the current persisted flags
            LogFlags flags = (LogFlags) ConfigSettings.LoggingFlags;
            // Clearing the flag makes LogManager.SetupFromLogFlags skip this logger on its next
            // config load.
            flags &= ~LogFlags.LogUseLoggly;
            ConfigSettings.LoggingFlags = (int) flags;

            // Disable the logger via playerprefs (In case we're not init'ed or signed in yet)
            PlayerPrefs.SetInt(kKillSwitchPlayerPrefsKey, 1);
        }

        private void ProcessLogEvents()
        {
            if (s_QueueEmpty)
            {
                return;
            }

            List<LogEvent> logEvents;
            lock (s_LogEvents)
            {
                // Copying and clearing under the lock blocks Log callers only for the snapshot,
                // not for serialization or sending.
                logEvents = new List<LogEvent>(s_LogEvents);
                s_LogEvents.Clear();
                s_QueueEmpty = true;
            }
            
            // The URI is built on first use and rebuilt whenever it no longer contains Env, so a
            // SetEnv change takes effect on the next batch; the format comes from config, with
            // ConfigSettings as the fallback.
            if (string.IsNullOrEmpty(m_Uri) || !m_Uri.Contains(Env))
            {
                string uriFormat = Config.getValue("LogglyUriFormat", ConfigSettings.LogglyUriFormat);
                m_Uri = string.Format(uriFormat, m_LogglyToken, Env);
            }

            string allMessages;
            using (var writer = new StringWriter())
            {
                foreach (var logEvent in logEvents)
                {
                    if (IsLogEventAdded(logEvent))
                    {
                        var messageData = logEvent.MessageData as IDictionary<String, object> ??
                                          new Dictionary<String, object>();
                        // The collection initializer calls Add, so MessageData must not already
                        // contain any of these keys, or an ArgumentException is thrown.
                        var allMessageData = new Dictionary<String, object>(messageData)
                        {
                            {"appName", AppName},
                            {"appVersion", AppVersion},
                            {"platform", Platform},
                            {"country", Country},
                            {"userId", UserId},
                            {"deviceId", zApplication.deviceID},
                            {"deviceModel", DeviceModel},
                            {"deviceMemory", DeviceMemory},
                            {"logLevel", logEvent.LogLevel},
                            {"logGroup", logEvent.LogGroup.Name},
                            {"timestamp", logEvent.DateReceived.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")},
                            {"message", logEvent.Message}
                        };

                        // Writing one JSON object per line makes the body a newline-delimited bulk
                        // payload.
                        writer.WriteLine(MiniJSON.Json.Serialize(allMessageData));
                    }
                }

                allMessages = writer.ToString();
                // If the filters reject every event, no request is sent.
                if (!string.IsNullOrEmpty(allMessages))
                {
                    var request = new HTTPRequest(m_Uri);
                    request
                        .WithPostMethod()
                        .WithContentType("application/json")
                        .WithData(allMessages, "application/json")
                        .WithCallback(OnResponse);
                    // for now, we're not logging anything on Samite-- just force these to the main thread
                    Samite.DispatchToMainThread(() => request.Send());
                }
            }
        }

        private void OnResponse(HTTPResponse response)
        {
        }

        /// <summary>
        /// Returns the Platform of the currently running app.
        /// </summary>
        /// <returns></returns>
        private static string GetPlatformName()
        {
            // Windows and macOS players and editors all report Standalone; any platform not listed
            // falls back to its enum name.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "Standalone";

                case RuntimePlatform.IPhonePlayer:
                    return "iOS";

                case RuntimePlatform.Android:
                    return "Android";
            }
            return Application.platform.ToString();
        }
    }
}

/*
 * Nested settings held in RemoteAppConfigDTO.remoteConfigSettings. DebugFlags holds four booleans,
 * RemoteConfigSettings adds two string lists for log flags and loggers, and LogOptions holds a
 * single stack trace switch.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace leash.core.config.model
{
    public class DebugFlags
    {
        #region Public Fields

        public Boolean displayAsserts { get; set; }
        public Boolean skipConfig { get; set; }
        public Boolean skipAgeGate { get; set; }
        public Boolean skipTutorial { get; set; }

        #endregion
    }

    public class LogOptions
    {
        #region Public Fields

        public bool includeStackTrace { get; set; }

        #endregion
    }

    public class RemoteConfigSettings
    {
        #region Public Fields

        public DebugFlags debugFlags { get; set; }
        public List<String> logFlags { get; set; }
        public List<String> loggers { get; set; }
        public LogOptions logOptions { get; set; }

        #endregion
    }
}

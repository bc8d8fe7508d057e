/*
 * Three integer leaderboard settings, read from RemoteAppConfigDTO.leaderboardSettings.
 */
using System;

namespace leash.core.config.model
{
    public class LeaderboardConfig
    {
        #region Public Member Fields

        public Int32 topPlayersCount { get; set; }
        public Int32 aboveAndBelowCount { get; set; }
        public Int32 minLevelForBadge { get; set; }

        #endregion
    }
}

/*
 * A fetch reward table variant with its daily and weekly reward lists. RemoteAppConfigDTO holds a
 * list of these tables, plus one FetchRewards stored as defaultFetchRewards.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
    public class FetchRewardTable : IDefinitionVariant
    {
        #region ctor

        public FetchRewardTable()
        { }

        #endregion ctor

        #region Properties

        /// <summary>
        /// Kept as a string, unlike the DateTime times in ChaseEventDefinition, so whoever reads it
        /// must parse it.
        /// </summary>
        public String startTime { get; set; }

        public Int32 durationWeeks { get; set; }

        public FetchRewards fetchRewards { get; set; }

        public String variantId { get; set; }

        public Int32 groupId { get; set; }

        public Boolean master { get; set; }

        #endregion Properties
    }

    public class FetchRewards
    {
        #region ctor

        public FetchRewards()
        { }

        #endregion ctor

        #region Properties

        public List<String> dailyRewards { get; set; }

        public List<String> weeklyBonus { get; set; }
 
        #endregion Properties
    }
}

using System.Collections.Generic;

namespace leash.core.config.model
{
    public class OrangeThroneEventOverride
	{
		public long eventID { get; set; }
        /// <summary>
        /// Times are long, and their unit is not fixed by this type.
        /// </summary>
        public long startTime { get; set; }
        public long endTime { get; set; }

        public List<string> snowballDefeatedRewards { get; set; } // Rewards for defeating the snowball person
        public List<OrangeThroneRewardTierOverride> rewardOverrides { get; set; } // Reward tiers for collecting certain number of carrots
    }

    /// <summary>
    /// One tier of OrangeThroneEventOverride.rewardOverrides, keyed by index.
    /// </summary>
    public class OrangeThroneRewardTierOverride
    {
        public int index { get; set; }
        public int requiredCarrots { get; set; }
        public List<string> rewards { get; set; }
    }
}

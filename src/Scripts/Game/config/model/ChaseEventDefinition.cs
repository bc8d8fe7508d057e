/*
 * Data shapes for a chase event in remote config. The event carries its times, event id, variant
 * fields and reward type strings. Its chase objects each hold a level offset, a timer multiplier,
 * first-time rewards and a list of per-zone weight data.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
	public class ChaseEventDefinition : IDefinitionVariant
	{
		public String variantId { get; set; }
		public Int32 groupId { get; set; }
		public Boolean master { get; set; }

		public DateTime startTime { get; set; }
		public DateTime endTime { get; set; }
		public Int32 eventId { get; set; }
		public DateTime latestPossibleDeadline { get; set; }
        public bool allUseSameTimer { set; get; }
        public List<String> rewardTypes { get; set; }
		public List<ChaseObjectDefinition> chaseObjects { get; set; }
	}

    public class ChaseObjectDefinition
	{
		public Int32 levelOffset { get; set; }
		public Single timerMultiplier { get; set; }
		/// <summary>
		/// One ChasePerZoneData per zone, each with two separate lists of float weights.
		/// </summary>
		public List<ChasePerZoneData> rewardPerZoneWeights { get; set; }
		public List<String> firstTimeReward { get; set; }
	}

	public class ChasePerZoneData
	{
		public List<Single> rewardCountWeights { get; set; }
		public List<Single> rewardTypeWeights { get; set; }
	}
}

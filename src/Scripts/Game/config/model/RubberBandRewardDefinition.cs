/*
 * A reward variant that points to one reward item by its string id, listed in
 * RemoteAppConfigDTO.rubberBandRewards.
 */
using System;

namespace leash.core.config.model
{
    public class RubberBandRewardDefinition : IDefinitionVariant
    {
        #region Public Member Fields
		
		public String id { get; set; }
		public String variantId { get; set; }
		public Int32 groupId { get; set; }
		public Boolean master { get; set; }
		public String rewardItemId { get; set; }

        #endregion
    }
}

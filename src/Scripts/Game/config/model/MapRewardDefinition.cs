/*
 * An end-of-chapter reward variant, listed in RemoteAppConfigDTO.endChapterRewards. It ties a
 * chapter number and a disabled flag to a list of nested MapRewardInfoDefinition entries.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
    #region Map Reward Definition

    public class MapRewardDefinition : IDefinitionVariant
    {
        #region Public Member Fields
		
		public String id { get; set; }
		public String variantId { get; set; }
		public Int32 groupId { get; set; }
		public Boolean master { get; set; }
        public Int32 chapter;
        public Boolean isDisabled;
        public List<MapRewardInfoDefinition> rewardInfos;

        #endregion
    }

    #endregion
}

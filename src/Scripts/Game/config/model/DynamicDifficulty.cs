/*
 * Settings for one dynamic difficulty variant. RemoteAppConfigDTO.dynamicDifficultyVariants holds
 * these in a dictionary keyed by string.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
    public class DynamicDifficultyVariant
    {
		#region Constructors

		public DynamicDifficultyVariant ()
		{
		}

		#endregion

		#region Public Member Fields

		public Boolean isEnabled { get; set; }
		public Boolean isReplayEnabled { get; set; }
		
		public Single aboveTargetThreshold { get; set; }
		public Single belowTargetThreshold { get; set; }

		// Multipliers to apply to moves
		public Single closeCallMultiplier { get; set; }
		public Single moveMultiplier { get; set; }
		public List<Int32> disableLevels { get; set; }

        #endregion
    }
}

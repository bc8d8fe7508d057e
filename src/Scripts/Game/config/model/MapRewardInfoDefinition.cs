/*
 * Building blocks of map rewards. RewardItemDefinition gives an item id, an integer type, a
 * quantity and a limiter id. MapRewardRequirementDefinition is an integer requirement type with an
 * integer parameter. MapRewardInfoDefinition links rewards and requirements as one variant, and
 * RemoteAppConfigDTO holds lists of it and of reward items.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
    #region Reward Item Definition

    public class RewardItemDefinition
    {
		#region Constructors

		public RewardItemDefinition ()
		{
		}

		#endregion

        #region Public Member Fields

		public String itemId { get; set; }
		public Int32 itemType { get; set; }
		public Int32 quantity { get; set; }
		public String limiterId { get; set; }

        #endregion
    }

    #endregion

    #region Reward Requirement Definition

    public class MapRewardRequirementDefinition
    {
		#region Constructors

		public MapRewardRequirementDefinition ()
		{
		}

		#endregion

        #region Public Member Fields

		public Int32 requirementType { get; set; }
		public Int32 requirementParam { get; set; }

        #endregion
    }

    #endregion

    #region Map Reward Info Definition

    public class MapRewardInfoDefinition : IDefinitionVariant
    {
		#region Constructors

        public MapRewardInfoDefinition()
        {
        }

		#endregion

        #region Public Member Fields

		public String id { get; set; }
		public String variantId { get; set; }
		public Int32 groupId { get; set; }
		public Boolean master { get; set; }
		/// <summary>
		/// Refers to reward items by string id rather than embedding RewardItemDefinition objects,
		/// so each id has to be matched against an item list elsewhere.
		/// </summary>
		public List<String> rewardItemIds { get; set; }
		public List<MapRewardRequirementDefinition> requirements { get; set; }

        #endregion
    }

    #endregion
}

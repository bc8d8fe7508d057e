/*
 * A purchasable product variant with an integer cost, a quantity and a list of included power-up
 * strings. It is listed in RemoteAppConfigDTO.purchaseProducts.
 */
using System;
using System.Collections.Generic;

namespace leash.core.config.model
{
    public class PurchaseProduct : IDefinitionVariant
    {
        #region Constructors

        public PurchaseProduct()
        {
        }

        #endregion

        #region Public Member Fields

		public String id { get; set; }
		public String variantId { get; set; }
		public Int32 groupId { get; set; }
		public Boolean master { get; set; }
		public Int32 cost { get; set; }
		public Int32 quantity { get; set; }
		public List<String> includedPowerUps { get; set; }

        #endregion
    }
}

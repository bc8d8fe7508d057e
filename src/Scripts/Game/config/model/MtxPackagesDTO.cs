/*
 * Store product definitions from remote config. MtxProduct carries separate iOS, Google and
 * Facebook product references, display text, a sprite name, a store visibility flag, level bounds
 * and variant fields. It also holds a list of BundleGift entries, each pairing an integer gift
 * type with a quantity.
 */
using System.Collections.Generic;
using leash.core.config.model;
using System;
using ProtoBuf;

namespace leash.core.config.model
{
    public class MtxProduct : IDefinitionVariant
    {
        #region Public Member Fields

        public String title { get; set; }
        public String ios_id { get; set; }
        public String google_id { get; set; }
        public String facebookProductURL { get; set; }
        public String description { get; set; }
        public Int32 quantityBase { get; set; }
        /// <summary>
        /// Price and currencyCode are both strings, so any numeric use requires parsing.
        /// </summary>
        public String price { get; set; }
		public Boolean consumable { get; set; }
        public String spriteName { get; set; }
        public String dealTextBase { get; set; }
        public String currencyCode { get; set; }
        public Boolean displayInStore { get; set; }
        public Int32 valueDisplay { get; set; }
        public List<BundleGift> bundledGifts { get; set; }
        /// <summary>
        /// minLevel and maxLevel are plain integers with no ordering enforced between them.
        /// </summary>
        public Int32 minLevel { get; set; }
        public Int32 maxLevel { get; set; }
		public String variantId { get; set; }
		public Int32 groupId { get; set; }
		public Boolean master { get; set; }

        #endregion
    }

    public class BundleGift
    {
        #region Public Member Fields

        public Int32 giftType { get; set; }
        public Int32 quantity { get; set; }

        #endregion
    }
}

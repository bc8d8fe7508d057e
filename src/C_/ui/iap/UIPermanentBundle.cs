/*
 * Store entry derived from the starter pack that lists each bundled power-up and infinite lives as
 * its own item view, instead of summed totals, and shows the coin amount in a dedicated field. The
 * base Setup calls the overridden SetupItems, which records the product's coin quantity. The
 * override of Setup then writes the coin text and hides the coin section when that quantity is
 * zero.
 */
using leash.core.iap;
using leash.core.localization.ui;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.resourcemanager;
using UnityEngine;
using UnityEngine.UI;
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using SerializeField = UnityEngine.SerializeField;

namespace leash.game.ui.iap
{
    class UIPermanentBundle : UIStarterPack
    {
        public GameObject m_CoinParent;
        [SerializeField] private TMPro_LocalizedLabel m_CoinQuantityText;
        /// <summary>
        /// Serialized, but SetupItems overwrites it from product.Quantity whenever a product is
        /// given. With a null product, the serialized value stays.
        /// </summary>
        [SerializeField] private int m_CoinQuantity;

        public override void Setup(InAppPurchaseProduct packProduct, UICoinStore parent)
        {
            // This must come first: base.Setup triggers SetupItems, which sets the m_CoinQuantity
            // read just below.
            base.Setup(packProduct, parent);
            if (m_CoinQuantityText != null)
                m_CoinQuantityText.text = m_CoinQuantity.ToString();

            if (m_CoinQuantity == 0)
                UIGlobal.setActiveSafe( m_CoinParent, false);
        }

        protected override void SetupItems(InAppPurchaseProduct product)
        {
            if (product == null)
                return;

            m_CoinQuantity = product.Quantity;

            var bundledGifts = product.BundledGifts;
            if (bundledGifts != null)
            {
                for (int i = 0, count = bundledGifts.Count; i < count; i++)
                {
                    BundledGift gift = bundledGifts[i];

                    zFriendFlixUser.GiftTypes giftType = gift.GiftType;

                    // Gift types without a case, including coins, add no view. Tile clear and
                    // row/column gifts map to the ItemType values PowerupChloeLaser and
                    // PowerupNormanDash. Zero quantities are dropped inside
                    // AddItemViewIfHasQuantity.
                    switch (giftType)
                    {
                        case zFriendFlixUser.GiftTypes.InfiniteLives:
                            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.InfiniteLives, gift.Quantity);
                            break;
                        case zFriendFlixUser.GiftTypes.PowerupPregameColorbomb:
                            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.PowerupPregameColorbomb, gift.Quantity);
                            break;
                        case zFriendFlixUser.GiftTypes.PowerupPregameLineclear:
                            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.PowerupPregameLineclear, gift.Quantity);
                            break;
                        case zFriendFlixUser.GiftTypes.PowerupTileclear:
                            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.PowerupChloeLaser, gift.Quantity);
                            break;
                        case zFriendFlixUser.GiftTypes.PowerupRowColumn:
                            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.PowerupNormanDash, gift.Quantity);
                            break;
                        case zFriendFlixUser.GiftTypes.PowerupPregameBomb:
                            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.PowerupPregameBomb, gift.Quantity);
                            break;
                    }
                }
            }
        }
    }
}

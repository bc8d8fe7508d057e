/*
 * Renders one store pack from an in-app purchase product: its title, a localized price, an icon
 * loaded by sprite name from a resource folder, and item views summarizing the contents. It starts
 * the purchase when the buy button is pressed. Setup stores the parent store and product, then
 * calls the virtual SetupItems, which subclasses override to lay items out differently. Both
 * layouts create views through AddItemViewIfHasQuantity. A purchasing flag blocks repeat taps
 * until the purchase callback fires. A successful purchase grants the product and closes the
 * parent store dialog.
 */
using leash.core.iap;
using leash.core.localization.ui;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.resourcemanager;
using UnityEngine;
using UnityEngine.UI;
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using Mathf = UnityEngine.Mathf;
using SerializeField = UnityEngine.SerializeField;

namespace leash.game.ui.iap
{
    class UIStarterPack : MonoBehaviour
    {
        public Image m_PackImage;
        [SerializeField] private GameObject m_ItemPrefab;
        [SerializeField] private TMPro_LocalizedLabel m_Title;
        [SerializeField] private TMPro_LocalizedLabel m_PriceLabel;
        [SerializeField] private Transform m_ItemContainer;

        private UICoinStore m_Parent;
        private InAppPurchaseProduct m_Product;
        /// <summary>
        /// True from a buy request until OnPurchaseComplete runs; while it is set, further buy
        /// clicks are ignored.
        /// </summary>
        private bool m_Purchasing;

        public virtual void Setup(InAppPurchaseProduct packProduct, UICoinStore parent)
        {
            m_Parent = parent;
            if (packProduct != null)
            {
                UIGlobal.setLabelTextSafe( m_Title, packProduct.Title );
                SetupPriceLabel(packProduct);
            }
            // Stored even when null, in which case HandleBuyButtonClicked does nothing.
            m_Product = packProduct;

            if (m_Product != null && !string.IsNullOrEmpty(m_Product.SpriteName) && m_PackImage != null)
            {
                // The sprite is resolved by name within UI/MtxIcons/ and loaded only if the asset
                // reference reports it is available. Otherwise an error is logged and the image
                // keeps its current sprite.
                string guid =
                    SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>().GetGUIDForAsset( m_Product.SpriteName, "UI/MtxIcons/" );
                WeakAssetReference spriteRef = new WeakAssetReference( guid, m_Product.SpriteName );
                if (spriteRef.IsAvailable)
                {
                    m_PackImage.sprite = spriteRef.LoadAsset<Sprite>();
                }
                else
                {
                    StaticLogEmitter.Error(LogGroups.UI, "UIStarterPack", "setup", "Unable to find sprite in UI/MtxIcons/{0}", m_Product.SpriteName );
                }
            }

            SetupItems(packProduct);
        }

        public void HandleBuyButtonClicked()
        {
            if(m_Product == null || m_Purchasing)
                return;

            m_Purchasing = true;
            SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().PurchaseIAP(
                m_Product.Identifier, OnPurchaseComplete );
        }

        private void SetupPriceLabel(InAppPurchaseProduct product)
        {
            if(m_PriceLabel == null)
                return;

            string localPrice = null;
            // Falls back to the localized #BuyCoins string when no local price is available for
            // the identifier.
            if (!SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().TryGetNimbleCatalogItemLocalPrice(
                product.Identifier, out localPrice))
            {
                localPrice = PetsLocalization.Get("strings", "#BuyCoins");
            }

            m_PriceLabel.text = localPrice;
        }

        protected virtual void SetupItems(InAppPurchaseProduct product)
        {
            int totalPowerups = 0;
            int totalCoins = 0;
            int infiniteLivesHours = 0;
            if (product == null)
                return;

            totalCoins = product.Quantity;

            var bundledGifts = product.BundledGifts;
            if (bundledGifts != null)
            {
                for (int i = 0, count = bundledGifts.Count; i < count; i++)
                {
                    BundledGift gift = bundledGifts[i];

                    zFriendFlixUser.GiftTypes giftType = gift.GiftType;

                    // Coins come from product.Quantity rather than from gifts, so coin and invalid
                    // gifts are skipped, and every other gift type counts as a power-up. Infinite
                    // lives take the largest value rather than a sum, so gifts of 12 and 24 show
                    // 24.
                    switch (giftType)
                    {
                        case zFriendFlixUser.GiftTypes.InfiniteLives:
                            infiniteLivesHours = Mathf.Max(infiniteLivesHours, gift.Quantity);
                            break;
                        default:
                            totalPowerups += gift.Quantity;
                            break;
                        case zFriendFlixUser.GiftTypes.Coins:
                        case zFriendFlixUser.GiftTypes.invalid:
                            break;
                    }
                }
            }

            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.Coins, totalCoins);
            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.Powerups, totalPowerups);
            AddItemViewIfHasQuantity(UIStarterPackItem.ItemType.InfiniteLives, infiniteLivesHours);
        }

        protected void AddItemViewIfHasQuantity(UIStarterPackItem.ItemType type, int quantity)
        {
            // Quantities below one create no view, so a pack without coins shows no coin item.
            if(quantity < 1 || m_ItemPrefab == null)
                return;

            GameObject itemObj = GameObject.Instantiate(m_ItemPrefab);
            itemObj.transform.SetParent(m_ItemContainer, false);
            UIStarterPackItem item = itemObj.GetComponent<UIStarterPackItem>();
            if (item != null)
            {
                item.Setup(type, quantity);
            }
        }

        void OnPurchaseComplete(bool success, int purchaseCents)
        {
            m_Purchasing = false;
            if(success)
            {
                // A failed purchase only clears the flag, leaving the dialog open for another
                // attempt.
                zFriendFlixUser.DoIAPPurchase(m_Product, purchaseCents, 0f);

                if (m_Parent != null)
                {
                    m_Parent.CloseDialog();
                }
            }
        }
    }
}

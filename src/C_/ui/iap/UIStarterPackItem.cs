/*
 * Displays one item of a store pack: a sprite picked by item type from serialized fields, plus a
 * label with the quantity. The three summary types come from the starter pack's totals, and the
 * specific power-up types from the permanent bundle's per-gift listing. Setup is reached through
 * AddItemViewIfHasQuantity, which calls it only for quantities of one or more.
 */
using leash.core.localization.ui;
using leash.game.localization;
using UnityEngine;
using UnityEngine.UI;
using Component = UnityEngine.Component;
using SerializeField = UnityEngine.SerializeField;

namespace leash.game.ui.iap
{
    class UIStarterPackItem : MonoBehaviour
    {
        /// <summary>
        /// Covers both the summary entries (Coins, Powerups, InfiniteLives) and the individual
        /// power-ups, and each value has a matching sprite field below.
        /// </summary>
        public enum ItemType
        {
            Coins,
            Powerups,
            InfiniteLives,
            PowerupPregameColorbomb,
            PowerupPregameLineclear,
            PowerupPregameBomb,
            PowerupNormanDash,
            PowerupChloeLaser,
        }

        [SerializeField] private Image m_Image;
        [SerializeField] private TMPro_LocalizedLabel m_Label;
        [SerializeField] private Sprite m_CoinSprite;
        [SerializeField] private Sprite m_InfiniteLivesSprite;
        [SerializeField] private Sprite m_PowerupClusterSprite;
        [SerializeField] private Sprite m_PowerupPregameColorbombSprite;
        [SerializeField] private Sprite m_PowerupPregameLineclearSprite;
        [SerializeField] private Sprite m_PowerupBombSprite;
        [SerializeField] private Sprite m_PowerupNormanDashSprite;
        [SerializeField] private Sprite m_PowerupChloeLaserSprite;

        public void Setup(ItemType type, int quantity)
        {
            Sprite theSprite = GetSpriteForItemType(type);

            SetupImage(theSprite);
            SetupLabel(type, quantity);
        }

        private Sprite GetSpriteForItemType(ItemType type)
        {
            // Each enum value has a case, so the trailing null is reached only for values outside
            // the enum, such as a cast integer.
            switch (type)
            {
                case ItemType.Coins:
                    return m_CoinSprite;
                case ItemType.Powerups:
                    return m_PowerupClusterSprite;
                case ItemType.InfiniteLives:
                    return m_InfiniteLivesSprite;
                case ItemType.PowerupPregameColorbomb:
                    return m_PowerupPregameColorbombSprite;
                case ItemType.PowerupPregameLineclear:
                    return m_PowerupPregameLineclearSprite;
                case ItemType.PowerupNormanDash:
                    return m_PowerupNormanDashSprite;
                case ItemType.PowerupChloeLaser:
                    return m_PowerupChloeLaserSprite;
                case ItemType.PowerupPregameBomb:
                    return m_PowerupBombSprite;
            }

            return null;
        }

        private void SetupImage(Sprite sprite)
        {
            // Both setup steps tolerate missing serialized references, leaving the item partly
            // filled instead of throwing.
            if(m_Image == null)
                return;

            m_Image.sprite = sprite;
        }

        private void SetupLabel( ItemType type, int quantity )
        {
            if(m_Label == null)
                return;

            if (type == ItemType.InfiniteLives)
                m_Label.LocalizedString = PetsLocalization.CreateLocString("strings", "InfiniteLivesHoursStarterPack", quantity);
            m_Label.text = quantity.ToString();
        }


    }
}

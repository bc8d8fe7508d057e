/*
 * Shows one upsell reward as an icon chosen by gift type and a plus-quantity label. UIUpsellDialog
 * instantiates it and calls Setup once per content entry. Setup is the only public entry point; it
 * fills the icon first and then the label from the same reward.
 */
using leash.core.localization.ui;
using UnityEngine;
using UnityEngine.UI;

public class UIUpsellItem : MonoBehaviour
{
    public Image m_Icon;
    public TMPro_LocalizedLabel m_Label;
    public Sprite m_CoinSprite;
    public Sprite m_BombSprite;
    public Sprite m_ColorbombSprite;
    public Sprite m_LineClearSprite;
    public Sprite m_RowcolumnClearSprite;
    public Sprite m_TileClearSprite;
    public Sprite m_InfiniteLivesSprite;

    public void Setup(RewardItem item)
    {
        SetupImage(item.m_GiftType);
        SetupLabel(item.m_GiftType, item.m_Quantity);
    }

    void SetupImage(zFriendFlixUser.GiftTypes type)
    {
        Sprite sprite = null;

        // Gift types without a case, such as extra moves, leave the sprite null, so the icon's
        // sprite is cleared rather than keeping a prefab default.
        switch (type)
        {
            case zFriendFlixUser.GiftTypes.Coins:
                sprite = m_CoinSprite;
                break;
            case zFriendFlixUser.GiftTypes.PowerupPregameBomb:
                sprite = m_BombSprite;
                break;
            case zFriendFlixUser.GiftTypes.PowerupPregameColorbomb:
                sprite = m_ColorbombSprite;
                break;
            case zFriendFlixUser.GiftTypes.PowerupPregameLineclear:
                sprite = m_LineClearSprite;
                break;
            case zFriendFlixUser.GiftTypes.PowerupRowColumn:
                sprite = m_RowcolumnClearSprite;
                break;
            case zFriendFlixUser.GiftTypes.PowerupTileclear:
                sprite = m_TileClearSprite;
                break;
            case zFriendFlixUser.GiftTypes.InfiniteLives:
                sprite = m_InfiniteLivesSprite;
                break;
        }

        m_Icon.sprite = sprite;
    }

    void SetupLabel(zFriendFlixUser.GiftTypes type, int quantity)
    {
        // The label uses only the quantity, so 3 becomes "+3", assigned as plain text.
        m_Label.text = string.Format("+{0}", quantity);
    }
}

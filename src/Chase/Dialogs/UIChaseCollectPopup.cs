/*
 * Fills a reward popup from a RewardSet and passes its collect button back to the owning
 * UIChaseDialog. Initialize must run before OnCollectClicked, because the click handler calls the
 * parent that Initialize stores.
 */
using UnityEngine;
using UnityEngine.UI;
using leash.core.localization.ui;
using leash.game.localization;

public class UIChaseCollectPopup : MonoBehaviour
{
    public TMPro_LocalizedLabel m_TitleLabel = null;
    public GameObject[] m_Rewards = null;

    private UIChaseDialog m_Parent = null;

    public void Initialize(UIChaseDialog parent, RewardSet rewardSet)
    {
        m_Parent = parent;

        m_TitleLabel.LocalizedString = PetsLocalization.CreateLocString("strings", rewardSet.m_RewardMsg);

        GiftDisplayRes giftRes = GiftDisplayRes.LoadResource();

        int itemIndex = 0;
        foreach (RewardItem item in rewardSet.allowedItems)
        {
            // Items beyond the number of slots are dropped. With 3 slots and 5 allowed items, only
            // the first 3 are shown.
            if (itemIndex >= m_Rewards.Length)
                break;

            Image itemImage = m_Rewards[itemIndex].GetComponent<Image>();
            TMPro_LocalizedLabel itemCount = m_Rewards[itemIndex].GetComponentInChildren<TMPro_LocalizedLabel>();

            // With no sprite found, the slot keeps its current sprite, but its count and
            // visibility are still set.
            Sprite sprite = giftRes.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, item.m_GiftType);
            if (sprite != null)
                itemImage.sprite = sprite;
            itemCount.text = item.m_Quantity.ToString();

            m_Rewards[itemIndex].SetActive(true);
            ++itemIndex;
        }

        // Slots left unused are hidden, so with 3 slots and 2 items, slot 2 is deactivated.
        for ( ; itemIndex < m_Rewards.Length; ++itemIndex)
        {
            m_Rewards[itemIndex].SetActive(false);
        }
    }

    public void OnCollectClicked()
    {
        m_Parent.OnCollectClicked();
    }
}

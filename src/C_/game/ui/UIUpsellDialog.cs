/*
 * Fills a promotional dialog from an upsell's definition: a localized name and discount, one
 * spawned item view per content entry, and either a free collect button or a purchase button
 * priced from the store product. Both button handlers close the dialog before handing the purchase
 * or collection to the upsell. Update refreshes a countdown label each frame.
 */
using leash.core.iap;
using leash.core.localization;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.upsell;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIUpsellDialog : leash.game.ui.UILeashDialog
{
    public TMPro_LocalizedLabel m_PromotionNameLabel;
    public TMPro_LocalizedLabel m_DiscountLabel;
    public TMPro_LocalizedLabel m_RemainingTimeLabel;
    public TMPro_LocalizedLabel m_PriceLabel;
    public Transform m_ItemContainer;
    public GameObject m_ItemPrefab;
    public GameObject m_CollectBtn;
    public GameObject m_PurchaseBtn;
    public GameObject m_DiscountObj;

    private Upsell m_Upsell;

    public void Setup(Upsell upsell)
    {
        m_Upsell = upsell;
        UpsellDefinition def = m_Upsell.m_Definition;

        m_PromotionNameLabel.LocalizedString = PetsLocalization.CreateLocString("strings", def.promotionName);
        m_DiscountLabel.LocalizedString = PetsLocalization.CreateLocString("strings", "#Discount", def.discount);

        for (int i = 0; i < def.contents.Count; i++)
        {
            RewardItem item = new RewardItem(def.contents[i]);

            if(item != null)
                AddItem(item);
        }

        if(m_Upsell.IsFree())
        {
            m_CollectBtn.SetActive(true);
            m_PurchaseBtn.SetActive(false);
            m_DiscountObj.SetActive(false);
        }
        else
        {
            // If the product lookup fails, the error is logged and the three objects keep whatever
            // active state the prefab gave them.
            InAppPurchaseProduct product = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().GetIAPProduct(m_Upsell.GetMtxIdentifier());

            if(product != null)
            {
                m_PriceLabel.text = product.Price;
                m_CollectBtn.SetActive(false);
                m_PurchaseBtn.SetActive(true);
                m_DiscountObj.SetActive(true);
            }
            else
            {
                Log.Error("Setup", "Can't find IAP product with ID {0}", m_Upsell.GetMtxIdentifier());
            }
        }
    }

    public void PurchaseUpsell()
    {
        // Closing first means the dialog is dismissed regardless of how the purchase later turns
        // out.
        CancelDialog();
        m_Upsell.PurchaseUpsell();
    }

    public void CollectUpsell()
    {
        CancelDialog();
        m_Upsell.CollectItems();
    }

    void AddItem(RewardItem item)
    {
        GameObject itemObj = GameObject.Instantiate(m_ItemPrefab);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position under the new parent.
        itemObj.transform.SetParent(m_ItemContainer, false);
        UIUpsellItem upsellItem = itemObj.GetComponent<UIUpsellItem>();

        if(upsellItem != null)
            upsellItem.Setup(item);
    }

    void Update()
    {
        double remainTime = m_Upsell.GetRemainingTimeInSeconds();

        // A negative remaining time leaves the label at its last value.
        if(remainTime >= 0)
        {
            TimeSpan t = TimeSpan.FromSeconds(remainTime);

            // A day or more shows whole days only, so 100000 seconds reads "1 Days". Less than a
            // day shows hours:minutes:seconds, so 3725 seconds reads 01:02:05.
            if(t.Days > 0)
            {
                m_RemainingTimeLabel.text = string.Format("{0} Days", t.Days);
            }
            else
            {
                m_RemainingTimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                                        t.Hours,
                                                        t.Minutes,
                                                        t.Seconds);
            }
        }
    }
}

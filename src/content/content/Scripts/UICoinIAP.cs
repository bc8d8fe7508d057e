/*
 * One coin pack entry in the coin store. setup fills in the title, quantity, local price, deal
 * badge and icon from the product. BuyCoins starts the in-app purchase, and a successful result is
 * recorded on the user before the parent store closes. The purchase button is disabled while the
 * MTX_ANDROID kill switch is present. That check runs on setup and again on each kill-switch
 * update while listening. OnDestroy unloads the icon asset.
 */
using UnityEngine;
using UnityEngine.UI;
using leash.core.localization.ui;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.resourcemanager;
using leash.core.iap;
using leash.core.killswitches;
using leash.core.config.model;

public class UICoinIAP : MonoBehaviour
{
    [SerializeField] private TMPro_LocalizedLabel m_Title;
    [SerializeField] private TMPro_LocalizedLabel m_Quantity;
    [SerializeField] private TMPro_LocalizedLabel m_Price;
    [SerializeField] private Image m_Icon;
    [SerializeField] private TMPro_LocalizedLabel m_DealText;
    [SerializeField] private GameObject m_Badge;
    [SerializeField] private Button m_PurchaseButton;

    /// <summary>
    /// Set by setup; BuyCoins and the completion callback use it, so setup must run before a
    /// purchase.
    /// </summary>
    [HideInInspector] public InAppPurchaseProduct m_Product;

    private UICoinStore m_CoinStoreParent;
    private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.UI, "UICoinIAP");
    private LogEmitter Log { get { return s_LogEmitter; } }
    /// <summary>
    /// Kept so OnDestroy can unload the icon it loaded.
    /// </summary>
    private WeakAssetReference m_SpriteAsset;

    public void setup(InAppPurchaseProduct product, UICoinStore parent)
    {
        m_Product = product;
        int nNumItems = product.Quantity;

        UIGlobal.setLabelTextSafe(m_Title, product.Title);
        UIGlobal.setLabelTextSafe(m_Quantity, PetsLocalization.FormatNumber(nNumItems));

        string price = null;
        // The price comes from the IAP manager's catalog. If the product is missing there, a
        // generic localized buy label is shown instead of a price.
        if (!SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().TryGetNimbleCatalogItemLocalPrice(product.Identifier, out price))
        {
            Log.Warning("setup", "InAppPurchaseProduct was not found in Nimble catalogue item dictionary.  Unable to determine local price for Nimble catalog item.  Using price from definitions.");
            price = PetsLocalization.Get("strings", "#BuyCoins");
        }

        UIGlobal.setLabelTextSafe(m_Price, price);
        if (!string.IsNullOrEmpty(product.DealText))
        {
            string dealTextString = product.DealText;
            // Users not of age get a separate deal string: a DealText of "X" is looked up as
            // "Xcoppa".
            if (!zCurrentUser.instance.IsOfAge)
            {
                dealTextString = product.DealText + "coppa";
            }
            UIGlobal.setLabelTextSafe(m_DealText, PetsLocalization.Get("strings", dealTextString));
        }
        else
        {
            // With no deal text, both the badge and the deal label are hidden.
            UIGlobal.setActiveSafe(m_Badge, false);
            UIGlobal.setActiveSafe(m_DealText, false);
        }

        if (!string.IsNullOrEmpty(product.SpriteName) && m_Icon != null)
        {
            // The icon is found by name under "UI/MtxIcons/" through the resource manager's GUID
            // lookup.
            m_SpriteAsset = new WeakAssetReference(SubsystemContainerSingleton<GameSystems>.Get<IResourceManager>().GetGUIDForAsset(m_Product.SpriteName, "UI/MtxIcons/"), m_Product.SpriteName);
            if (m_SpriteAsset.IsAvailable)
            {
                m_Icon.sprite = m_SpriteAsset.LoadAsset<Sprite>();
            }
            else
            {
                StaticLogEmitter.Error(LogGroups.UI, "UICoinIAP", "setup", "Unable to find sprite in Resources/UI/MtxIcons/{0}", m_Product.SpriteName);
            }
        }

        m_CoinStoreParent = parent;
        // Applied at setup so the button starts in the right state before any kill-switch update
        // arrives.
        HandleMTXKillswitch();
    }

    public void BuyCoins()
    {
        SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().PurchaseIAP(m_Product.Identifier, coinPurchaseCompleted);
    }

    private void coinPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents)
    {
        if (bSuccess)
        {
            // The purchase is recorded on the user with the charged cents before the store closes.
            // A failed purchase changes nothing.
            zFriendFlixUser.DoIAPPurchase(m_Product, nTotalPurchaseCents, 0);
            if (m_CoinStoreParent != null)
            {
                m_CoinStoreParent.CloseDialog();
            }
        }
    }

    void OnKillSwitchesUpdatedEvent(KillSwitchesUpdatedEvent e)
    {
        HandleMTXKillswitch();
    }

    void HandleMTXKillswitch()
    {
        if (m_PurchaseButton != null)
        {
            // The button stays interactable unless the MTX_ANDROID kill switch is present.
            m_PurchaseButton.interactable = !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.MTX_ANDROID);
        }
        else
        {
            Log.Warning("HandleMTXKillswitch", "m_PurchaseButton is null.  Unable to enable/disable button for MTX killswitch.");
        }
    }

    void OnEnable()
    {
        ZEventSystem.AddListener<KillSwitchesUpdatedEvent>(OnKillSwitchesUpdatedEvent);
    }

    void OnDestroy()
    {
        if (m_SpriteAsset != null)
        {
            m_SpriteAsset.UnloadAsset();
        }

        ZEventSystem.RemoveListener<KillSwitchesUpdatedEvent>(OnKillSwitchesUpdatedEvent);
    }
}

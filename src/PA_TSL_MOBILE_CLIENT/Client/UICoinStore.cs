/*
 * Builds the coin store dialog's scrollable list of in-app purchase offers. On Start,
 * FindEligibleProducts filters and orders the catalogue, SortProducts splits it into bundles and
 * single items, and bundles are ordered by GroupId. When m_ItemParent has a VerticalLayoutGroup,
 * it adds the first starter pack, a capped number of bundles and then single items, summing row
 * heights so that rows which would reach m_ScrollRectParent's height are not created. Otherwise it
 * adds only single items. OnMoreOffersClicked clears the list and rebuilds it without the height
 * limit, reusing the bundle and single-item lists that Start produced.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using leash.game.progress;
using leash.core.subsystems;
using leash.game.ui;
using leash.game.ui.iap;
using leash.game.localization;
using leash.core.iap;
using leash.game.starterpack;
using leash.game.ethics;
using UnityEngine.UI;


public class UICoinStore : UILeashDialog
{
    protected UICoinStore()
        : base("UICoinStore")
    {

    }

    /// <summary>
    /// When greater than zero, FindEligibleProducts narrows the catalogue to offers covering this
    /// many coins, so it must be set before Start builds the list.
    /// </summary>
    public int MissingAmount { get; set; }

    public GameObject m_IAPEntryPrefab;
    public GameObject m_IAPSpecialEntryPrefab;

    public GameObject m_OfferwallButton;
    public GameObject m_AdRemovalPanel;
    public GameObject m_AdButtonPanel;

	public GameObject m_MoreOffersButton;
	public RectTransform m_MoreOffersRectTransform;

	public GameObject m_ItemParent;
    public Text m_AdsLabel;

	[SerializeField]
	private RectTransform m_ScrollRect;

	[SerializeField]
	private RectTransform m_ScrollRectParent;

	[SerializeField]
	private GameObject m_StarterPackPrefab;

	private List<InAppPurchaseProduct> m_SingleItems;

	private List<InAppPurchaseProduct> m_Bundles;

    /// <summary>
    /// Cap on bundles added in the height-limited layout; Start lowers it by one when a starter
    /// pack row with a LayoutElement is added.
    /// </summary>
    public int m_BundlesFirstShown = 2;

    /// <summary>
    /// Prices in cents: under the missing-amount filter, a product at either price is kept whenever
    /// its quantity also covers MissingAmount.
    /// </summary>
    [SerializeField]
    private int m_ProductSuggestion1 = 0;
    [SerializeField]
    private int m_ProductSuggestion2 = 0;

    private void OnEnable()
    {
        // Paired with the RequestShowForPopupDestroy raised in OnDisable.
        ZEventSystem.Raise(new RequestHideForPopupCreate());

        int coinStoreBonus = zFriendFlixUser.CoinStoreBonusPercentage;
        // Only a positive bonus percentage swaps the ads label to the deal message.
        if (coinStoreBonus > 0)
        {
			ZUserKeys.GetDate("CoinStoreBonusExpireDate", DateTime.MinValue);

            string dealMessage = PetsLocalization.Get("strings", "#Bank_24hr_Deal");

            if (m_AdsLabel != null)
            {
                m_AdsLabel.text = dealMessage;
            }
        }

        zAdManager.instance.ShowBannerAd(BannerAdLocation.TRANSACTIONS_DIALOG);
    }

    private void OnDisable()
    {
        zAdManager.instance.HideBannerAd();
        ZEventSystem.Raise(new RequestShowForPopupDestroy());
    }

    public override void CloseDialog()
    {
        // Button presses are gated by the popup manager, so a blocked press does nothing.
        if (UIPopupManager.Instance.AllowButtonPress())
        {
            base.CloseDialog();
        }
    }

    public void ContinueToStore()
    {
        if (UIPopupManager.Instance.AllowButtonPress())
        {
            ZEventSystem.Raise(new ShowCoinStoreEvent(false, 0));
        }
    }

    public override void CancelDialog()
    {
        // The billboard event is raised before the dialog closes, then popups for the
        // canceled-purchase moment are requested.
        if (UIPopupManager.Instance.AllowButtonPress())
        {
            ZEventSystem.Raise(new DisplayBillboardEvent("market_no_purchase"));
            base.CancelDialog();

            IDialogManager dialogManager = SubsystemContainerSingleton<GameSystems>.Get<IDialogManager>();
            dialogManager.ShowDialogPopups(DialogConfig.SurfaceMomentType.CanceledCoinPurchase);
        }
    }

	// Use this for initialization
	void Start()
	{
		// Clears rows left from an earlier build before adding new ones.
		UIGlobal.DestroyChildren(m_ItemParent);


        List<InAppPurchaseProduct> pProducts = FindEligibleProducts();

		// SortProducts creates m_Bundles, so it must run before SortBundlesById.
		SortProducts(pProducts);
		SortBundlesById();

        Log.Info("Start", "pProducts.Count {0}", pProducts.Count);

		VerticalLayoutGroup group = m_ItemParent.GetComponent<VerticalLayoutGroup>();
	
		// controls whether bundles are shown or limited by height
		bool limitByHeight = group != null;
		// Running total of row heights plus spacing, compared against m_ScrollRectParent's height
		// to decide what still fits.
		float heightSoFar = 0f;

		if ( limitByHeight )
		{
			//Account for more offers button
			if( limitByHeight && m_MoreOffersButton != null )
			{
				// Reserves room for the more-offers button so offers never push it out of view.
				heightSoFar += m_MoreOffersRectTransform.rect.height;
			}

			IStarterPackManager starterPackManager = SubsystemContainerSingleton<GameSystems>.Get<IStarterPackManager>();
			List<StarterPackDTO> starterPacks = new List<StarterPackDTO>();
			starterPackManager.GetAvailablePacks(starterPacks);

			//Separator height
			float margin = 0f;
			// Layout spacing is added after every row when summing heights.
			margin = ( m_ItemParent.GetComponent<VerticalLayoutGroup>() == null ? 0f : m_ItemParent.GetComponent<VerticalLayoutGroup>().spacing);
			// Only the first available starter pack is shown here; with none, AddStarterPack is
			// not called.
			bool starterAdded = starterPacks.Count > 0 && AddStarterPack(starterPacks[0]);
			if ( starterAdded )
			{
				if ( limitByHeight && m_StarterPackPrefab.GetComponent<LayoutElement>() != null )
				{
					// For example, a preferred height of 300 and spacing of 10 add 310, and a cap
					// of 2 becomes 1.
					heightSoFar += m_StarterPackPrefab.GetComponent<LayoutElement>().preferredHeight 
					               + margin;

					//Reduce bundle number so first sight will show only starterpack
					m_BundlesFirstShown--;
				}
			}

			//Returns how many bundles were added
			int amountBundlesAdded = 0;
			// heightSoFar is passed by value, so the bundle heights AddBundles adds are not seen
			// here; the next step adds them again.
			amountBundlesAdded = AddBundles(limitByHeight,heightSoFar,margin,m_BundlesFirstShown);
			if (limitByHeight)
			{
				// For example, a bundle height of 200, spacing of 10 and 2 bundles added give 420
				// more.
				heightSoFar += ( GetBundleHeight() + margin) * amountBundlesAdded;
			}

			if ( limitByHeight && m_ItemParent.GetComponent<VerticalLayoutGroup>() != null)
			{
				heightSoFar += margin;
			}

			// AddSingleItems returns the height after the last row it counted.
			heightSoFar = AddSingleItems(limitByHeight,heightSoFar,margin);
		}
		else
		{
			// Without a layout group, starter packs and bundles are left out and every displayable
			// single item is added.
			AddSingleItems (false);
		}

		// Init Offer wall if available
		SetupOfferwall();

        if (m_AdButtonPanel != null)
        {
            // The ad button panel follows the offerwall button's state, so SetupOfferwall has to
            // run first.
            bool offerwallEnabled = m_OfferwallButton != null && m_OfferwallButton.activeSelf;

            m_AdButtonPanel.SetActive(offerwallEnabled);
        }

        if (m_AdRemovalPanel != null)
        {
            m_AdRemovalPanel.SetActive( zAdManager.AdsEnabled );
        }
    }

	/// <summary>
	/// Partitions products by whether they carry bundled gifts, keeping input order and dropping
	/// null entries; both lists are rebuilt on each call, and a null argument leaves them as they
	/// were.
	/// </summary>
	private void SortProducts(List<InAppPurchaseProduct> products)
	{
		if (products == null)
		{
			return;
		}

		m_Bundles = new List<InAppPurchaseProduct>();
		m_SingleItems = new List<InAppPurchaseProduct>();

		for (int i = 0; i < products.Count; i++)
		{
			InAppPurchaseProduct product = products[i];

			if (product != null)
			{
				if (product.BundledGifts.Count > 0)
				{
					m_Bundles.Add(product);
				}
				else
				{
					m_SingleItems.Add(product);
				}
			}
		}
	}

	/*
	 * Sort bundles by group ID so that they are always displayed in the same order
	 */
	private void SortBundlesById()
	{
		if (m_Bundles == null)
		{
			return;
		}

		// Null entries sort first; the rest go by ascending GroupId. List.Sort is not stable, so
		// bundles with equal GroupId may change relative order.
		m_Bundles.Sort((lhs, rhs) =>
		{
			if (lhs == null && rhs == null)
			{
				return 0;
			}
			else if (lhs == null)
			{
				return -1;
			}
			else if (rhs == null)
			{
				return 1;
			}

			return lhs.GroupId.CompareTo(rhs.GroupId);
		});
	}

	/**
	 * Add individual items to the scroll list
	 */
	private float AddSingleItems( bool limitHeight , float heightSoFar = 0f , float margin = 0)
    {
		for (int i = 0; i < m_SingleItems.Count; i++)
		{
			InAppPurchaseProduct product = m_SingleItems[i];

			if (!product.DisplayInStore)
			{
				// Don't display this in the coin store.
				continue;
			}

			if (product.BundledGifts.Count == 0)
			{
                InAppPurchaseProduct pProduct = product;
                Log.Info("Start", "pProduct.m_Title {0}  pProduct.m_iOS_ID {1}  pProduct.definitionsPrice {2}  pProduct.m_DealText {3}  pProduct.m_SpriteName {4}",
                    pProduct.Title ?? "NULL", pProduct.iOS_ID ?? "NULL", pProduct.DefinitionsPrice ?? "NULL", pProduct.DealText ?? "NULL", pProduct.SpriteName ?? "NULL");

				if ( limitHeight )
				{
					//add entry height and margin in case limitHeight is on,allowing us to cut extra items
					heightSoFar += ( m_IAPEntryPrefab.GetComponent<LayoutElement>() == null ? margin : m_IAPEntryPrefab.GetComponent<LayoutElement>().preferredHeight + margin );
					//if scrollview is bigger than scrollRectPArent,this space is not visible for player,just break it
					if ( heightSoFar >= m_ScrollRectParent.rect.height)
					{
						break;
					}
				}
				GameObject newInstance = SceneUtilities.AddChild(m_ItemParent, m_IAPEntryPrefab);
				if (newInstance != null)
				{
					// Rows are named by list index, for example 7 becomes "007".
					newInstance.name = i.ToString("000");

					UICoinIAP instance = newInstance.GetComponentInChildren<UICoinIAP>();

					if (instance != null)
					{
                        instance.setup(product, this);
					}
				}
			}
		}
        return heightSoFar;
	}

	/**
	 * adds the  starterpack
	 */ 
	private bool AddStarterPack( StarterPackDTO pack )
	{
		if (pack != null)
		{
			InAppPurchaseProduct product = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().GetIAPProductFromGoogleId(pack.productGoogleId);

			GameObject newInstance = SceneUtilities.AddChild(m_ItemParent, m_StarterPackPrefab);

			if (newInstance != null)
			{
				UIStarterPack setup = newInstance.GetComponentInChildren<UIStarterPack>();
				if  (setup != null)
				{
					setup.Setup( product , this );
					return true;
				}
			}
		}
		return false;
	}

	/**
	 * adds all the starter packs
	 */ 
	private bool AddAllStarterPacks( List<StarterPackDTO> packs )
	{
		if (packs != null)
		{
			for ( int i =0 ; i < packs.Count ; i++ )
			{
				AddStarterPack( packs[i] );
			}
		}

		return false;
	}

	/**
	 * Adds a single bundle 
	 */ 
	private bool AddBundle( InAppPurchaseProduct product , int sceneId = 0 , bool limitHeight = false , float heightSoFar = 0f , float margin = 0 )
	{
		//get bundle prefab height
		float bundleHeight = GetBundleHeight();
		//current level
		int currentLevel = (SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetFurthestUnlockedLevel().OverallLevelIndex + 1);
		if ( product != null && product.MinLevel <= currentLevel )
		{
			//if it is possible to add bundle and level requirements are ok, add it
			if ( !limitHeight || bundleHeight + margin + heightSoFar < m_ScrollRectParent.rect.height)
			{
				GameObject newInstance = SceneUtilities.AddChild(m_ItemParent, m_IAPSpecialEntryPrefab);
				if (newInstance != null)
				{
					newInstance.name = sceneId.ToString("000");

					UIStarterPack instance = newInstance.GetComponentInChildren<UIStarterPack>();

					if (instance != null)
					{
						instance.Setup(product, this);
						return true;
					}
				}

			}
		}
        return false;
	}

	/**
	 * Adds the bundles to the scroll list
	 */ 
	private int AddBundles( bool limitHeight , float heightSoFar = 0f , float margin = 0f , int max = 0)
    {
		int amountBundlesAdded = 0;
        for (int i = 0; i < m_Bundles.Count; i++)
		{
			//if limitByHeight and amountBundlesAdded equals its max, break
			if ( limitHeight && amountBundlesAdded >= max )
			{
				break;
			}
			InAppPurchaseProduct product = m_Bundles[i];
			if (product == null || !product.DisplayInStore)
			{
				// Don't display this in the coin store.
				continue;
			}

            bool added = AddBundle(product , i , limitHeight , heightSoFar , margin);
			if (added)
			{
				amountBundlesAdded++;
				heightSoFar += ( GetBundleHeight()  + margin);
			}

    }
        return amountBundlesAdded;
    }
        
	/**
	 * Gets individual bundle height from the prefab
	 */
	private float GetBundleHeight()
	{
		if ( m_IAPSpecialEntryPrefab != null )
		{
			LayoutElement entryPrefabSize = m_IAPSpecialEntryPrefab.GetComponent<LayoutElement>();
			if ( entryPrefabSize != null )
			{
				return  entryPrefabSize.preferredHeight;
			}
		}

		return 0f;
	}

	/// <summary>
	/// Rebuilds the full list: it hides the more-offers button and enables the ContentSizeFitter so
	/// the content grows to fit every row. Rows come from m_Bundles and m_SingleItems as built in
	/// Start, plus every available starter pack, with no height limit.
	/// </summary>
	public void OnMoreOffersClicked()
	{
		UIGlobal.DestroyChildren( m_ItemParent );
		UIGlobal.setActiveSafe( m_MoreOffersButton , false );

		ContentSizeFitter fit = GetComponentInChildren<ContentSizeFitter>();

		if ( fit != null )
		{
			fit.enabled = true;
		}

		// Create a sorted list of all the products that can be purchased
		List<InAppPurchaseProduct> pProducts = FindEligibleProducts();

		Log.Info("Start", "pProducts.Count {0}", pProducts.Count);

		IStarterPackManager starterPackManager = SubsystemContainerSingleton<GameSystems>.Get<IStarterPackManager>();
		List<StarterPackDTO> starterPacks = new List<StarterPackDTO>();
		starterPackManager.GetAvailablePacks(starterPacks);
	
		AddAllStarterPacks( starterPacks );
		AddBundles (false, 0f);
		AddSingleItems (false);

		// Init offer wall if available
		SetupOfferwall();

		if (m_AdButtonPanel != null)
		{
			bool offerwallEnabled = m_OfferwallButton != null && m_OfferwallButton.activeSelf;

			m_AdButtonPanel.SetActive(offerwallEnabled);
		}

		if (m_AdRemovalPanel != null)
		{
			m_AdRemovalPanel.SetActive( zAdManager.AdsEnabled );
		}
	}

    private List<InAppPurchaseProduct> FindEligibleProducts()
    {

        // Copies the manager's product list so the removals below do not alter it.
        List<InAppPurchaseProduct> pProducts = new List<InAppPurchaseProduct>(SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().IAPProducts);

        //Check for SKU(Configs of IAP) Removal and spender condition before adding removal ad bundle to list
        bool isSpender = zFriendFlixUser.isSpender();
        int skuRemoveVariant = ZSwrve.instance.GetResourceAttribute<int>("SKU_Remove", "variant", 0);
        // In remote variant 2, the first product is dropped for spenders.
        if (skuRemoveVariant == 2)
        {
			if (isSpender && pProducts.Count > 0)
            {
                pProducts.RemoveAt(0);
            }
        }
        //Check for missing ammount
        if (MissingAmount > 0)
        {
            FilterProductsForMissingAmmount(pProducts);
        }

        // Define order of products
        int skuSorting = ZSwrve.instance.GetResourceAttribute<int>("SKU_Sorting", "variant", 0);
		// Reversal applies in sorting variant 2 for everyone and in variant 3 only for spenders;
		// it runs after filtering.
		bool ascending = (skuSorting == 2) || ((skuSorting == 3) && isSpender);
		if (ascending)
        {
            pProducts.Reverse();
        }

        return pProducts;
    }

    /// <summary>
    /// Keeps the first product whose quantity covers MissingAmount, plus any product priced at a
    /// suggestion that also covers it. For example, quantities 100, 500, 1200 and 3000 with
    /// MissingAmount 600 and no suggestion match leave only 1200. If none covers it, only the last
    /// product is kept. An empty list stays empty.
    /// </summary>
    private void FilterProductsForMissingAmmount(List<InAppPurchaseProduct> products)
    {
        //Find the first SKU which has a quantity greater than or equal to missing amount 
        int indexOfFirstGreater = -1;
        for (int i = 0; i < products.Count; i++)
        {
            if (products[i].Quantity >= MissingAmount)
            {
                indexOfFirstGreater = i;
                break;
            }
        }
        //If no SKU covers the missing ammount, keep the last one
        if (indexOfFirstGreater < 0)
        {
            indexOfFirstGreater = products.Count - 1;
        }

        // Iterates backwards so that RemoveAt does not shift indices still to be visited.
        for (int i = products.Count - 1; i >= 0; i--)
        {
            int priceInCents = products[i].PriceInCents;
            int quantity = products[i].Quantity;
            if ((priceInCents == m_ProductSuggestion1 || priceInCents == m_ProductSuggestion2) && quantity >= MissingAmount)
            {
                //If price is equals to suggested SKU and quantity is greater or equals to missing ammount, keep the element
                continue;
            }
            if (i != indexOfFirstGreater)
            {
                //If the element isn't the one selected above
                products.RemoveAt(i);
            }
        }
    }

    private void SetupOfferwall()
    {
        if (m_OfferwallButton == null)
        {
            return;
        }

        // The button is shown only when the user is of age, the ad manager can show an offerwall,
        // and the test setup flag is on. Its location is set to the coin store before it is shown.
        if (zCurrentUser.instance.IsOfAge && zAdManager.instance.CanShowOfferwall() && TestSetup.Get.m_EnableOfferwall)
        {
            UIOfferWallButton button = m_OfferwallButton.GetComponent<UIOfferWallButton>();
            if (button != null)
            {
                button.Location = AdLocation.CoinStore;
            }
            m_OfferwallButton.SetActive(true);
        }
        else
        {
            m_OfferwallButton.SetActive(false);
        }
    }
}

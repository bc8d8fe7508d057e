/*
 * Sells catalog products for in-app coins, one purchase at a time, with a journal so that an
 * interrupted purchase can be resumed. A purchase starts in tryPurchaseProduct, which runs the
 * PurchaseProduct coroutine. That coroutine fetches the wallet balance, checks the cost on the
 * client, and writes a transaction id to the journal. The wallet transaction itself starts only
 * when a SaveCompletedEvent arrives while a transaction id is pending. Its result returns on the
 * main thread to FinishProductPurchase, which sets the status back to Completed;
 * PostSavePurchaseProduct waits for that before it clears the journal, notifies listeners and
 * resets the shared pending fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using leash.core.config;
using leash.core.config.model;
using leash.core.logging;
using leash.core.network;
using leash.core.shutdown;
using leash.core.subsystems;
using leash.core.wallet;
using leash.core.wallet.common;
using leash.core.wallet.common.models;
using leash.game.localization;
using UnityEngine;

public class CoinPurchaseProducts : MonoBehaviour
{
	/// <summary>
	/// Outcome written into CPurchaseResult.m_oPurchaseResult by the purchase flow.
	/// </summary>
	public enum PurchaseResult
	{
		Success = 0,
		FailedNoFunds = 1,
		InvalidID = 2
	}

	private enum PurchaseStatus
	{
		InProgress = 0,
		Completed = 1
	}

	/// <summary>
	/// Keyed by product ID; replaced as a whole each time the config is rebuilt.
	/// </summary>
	private Dictionary<string, CoinPurchaseProduct> m_ProductsDictionary = new Dictionary<string, CoinPurchaseProduct>();

	private ZEventBank m_EventBank;

	/// <summary>
	/// Acts as a single-purchase lock: InProgress from tryPurchaseProduct until
	/// FinishProductPurchase.
	/// </summary>
	private PurchaseStatus m_PurchaseStatus = PurchaseStatus.Completed;

	public string m_ParseClassName;

	private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "CoinPurchaseProducts");

	private bool m_GetBalanceComplete;

	private bool m_GetBalanceSuccessful;

	/// <summary>
	/// The pending fields are shared across PurchaseProduct, PostSavePurchaseProduct and
	/// FinishProductPurchase, and are reset only at the end of PostSavePurchaseProduct.
	/// </summary>
	private CoinPurchaseProduct m_PendingPurchaseProduct;

	private string m_PendingTransactionId;

	private CPurchaseResult m_PendingPurchaseResult;

	private Action<CPurchaseResult> m_PendingPurchaseCallback;

	public static CoinPurchaseProducts instance { get; set; }

	private static LogEmitter Log
	{
		get
		{
			return s_LogEmitter;
		}
	}

	private void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<SwrveResourcesUpdatedEvent>(OnSwrveResourcesUpdatedEvent), ZEventBank.Listener<CatalogDownloadedEvent>(OnCatalogDownloaded), ZEventBank.Listener<AuthenticationSuccessEvent>(OnAuthenticationSuccess), ZEventBank.Listener<SaveCompletedEvent>(OnSaveCompleted));
		// Authentication may already have happened before this component was enabled, so the
		// journal is processed right away instead of waiting for an event.
		if (Authentication.IsAuthenticated)
		{
			OnAuthenticationSuccess();
		}
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void Awake()
	{
		instance = this;
		// Clears the static instance on shutdown so that no stale reference survives.
		GameSystems.Get<IShutdownHook>().AddHook(delegate
		{
			instance = null;
		});
		// Without config the dictionary stays empty until a resource or catalog event rebuilds it.
		if (GAEHelper.AppConfig != null)
		{
			BuildProductsDictionary();
		}
	}

	/// <summary>
	/// Converts the configured purchase products through definition variants into
	/// CoinPurchaseProduct objects.
	/// </summary>
	private void BuildProductsDictionary()
	{
		List<PurchaseProduct> purchaseProducts = GAEHelper.AppConfig.purchaseProducts;
		List<IDefinitionVariant> source = ConfigUtilities.ConvertToVariants(purchaseProducts);
		Func<IDefinitionVariant, CoinPurchaseProduct> processDefinitionFunction = (IDefinitionVariant definitionVariant) => new CoinPurchaseProduct((PurchaseProduct)definitionVariant);
		List<CoinPurchaseProduct> list = ConfigUtilities.ProcessDefinitionVariants(source, processDefinitionFunction);
		m_ProductsDictionary = new Dictionary<string, CoinPurchaseProduct>();
		foreach (CoinPurchaseProduct item in list)
		{
			// Dictionary.Add throws on a duplicate ID, so product IDs in the config must be
			// unique.
			m_ProductsDictionary.Add(item.ID, item);
		}
	}

	private void OnSwrveResourcesUpdatedEvent(SwrveResourcesUpdatedEvent e)
	{
		BuildProductsDictionary();
	}

	private void OnCatalogDownloaded(CatalogDownloadedEvent e)
	{
		BuildProductsDictionary();
	}

	private void OnAuthenticationSuccess(AuthenticationSuccessEvent e = null)
	{
		ProcessJournal();
	}

	public CoinPurchaseProduct getProduct(string sID)
	{
		CoinPurchaseProduct value = null;
		CoinPurchaseProduct value2 = null;
		m_ProductsDictionary.TryGetValue(sID, out value);
		// An override redirects a lookup: for product "a" with override "b", "b" is returned if it
		// exists, otherwise "a". An override of "default", in any letter case, is ignored.
		if (value != null && !string.IsNullOrEmpty(value.SwrveOverride) && !value.SwrveOverride.ToLower().Equals("default"))
		{
			string sID2 = value.SwrveOverride;
			m_ProductsDictionary.TryGetValue(sID2, out value2);
		}
		return (value2 != null) ? value2 : value;
	}

	public void tryPurchaseProduct(string id, Action<CPurchaseResult> callback)
	{
		tryPurchaseProduct(id, null, callback);
	}

	/// <summary>
	/// A null transactionId means a new purchase; a non-null one resumes a journaled purchase.
	/// </summary>
	private void tryPurchaseProduct(string id, string transactionId, Action<CPurchaseResult> callback)
	{
		Log.Info("tryPurchaseProduct", "Attempting to purchase product {0}", id);
		switch (m_PurchaseStatus)
		{
		case PurchaseStatus.InProgress:
			// The request is dropped, and its callback is never invoked.
			Log.Warning("tryPurchaseProduct", "Attempting to purchase product but purchase is already in progress!");
			break;
		case PurchaseStatus.Completed:
			m_PurchaseStatus = PurchaseStatus.InProgress;
			StartCoroutine(PurchaseProduct(id, transactionId, callback));
			break;
		}
	}

	/// <summary>
	/// Covers only the stage before the wallet transaction; the transaction is started later from
	/// OnSaveCompleted.
	/// </summary>
	private IEnumerator PurchaseProduct(string id, string transactionId, Action<CPurchaseResult> callback)
	{
		m_PendingPurchaseCallback = callback;
		m_PendingPurchaseResult = new CPurchaseResult();
		m_PendingPurchaseResult.PurchaseId = id;
		m_PendingPurchaseProduct = getProduct(id);
		// An unknown ID ends here without showing the busy dialog and without invoking the
		// callback.
		if (m_PendingPurchaseProduct == null)
		{
			m_PendingPurchaseResult.m_oPurchaseResult = PurchaseResult.InvalidID;
			m_PurchaseStatus = PurchaseStatus.Completed;
			yield break;
		}
		ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));
		m_GetBalanceComplete = false;
		m_GetBalanceSuccessful = false;
		if (transactionId == null)
		{
			// Polls once per frame until OnGetWalletBalanceComplete sets the flag.
			WalletBalanceService.Instance.GetBalance(OnGetWalletBalanceComplete);
			while (!m_GetBalanceComplete)
			{
				yield return null;
			}
		}
		else
		{
			// A resumed purchase skips the balance fetch and is treated as successful.
			m_GetBalanceComplete = true;
			m_GetBalanceSuccessful = true;
		}
		WalletTransactionResult walletTransactionResult;
		if (m_GetBalanceSuccessful)
		{
			Log.Info("PurchaseProduct", "Successfully fetched wallet balance.");
			int cost = m_PendingPurchaseProduct.Cost;
			int balance = LocalWallet.GetBalance();
			Log.Info("PurchaseProduct", "Current balance: {0}, cost of product {1}: {2}", balance, id, cost);
			// The client-side check applies only to new purchases. With a balance of 40 and a cost
			// of 100, the shortage is 60 and the result is FailedNoFunds.
			if (balance < cost && transactionId == null)
			{
				Log.Warning("PurchaseProduct", "Insufficient balance to purchase item (client determination)");
				walletTransactionResult = new WalletTransactionResult();
				walletTransactionResult.Error = WalletTransactionResult.TransactionError.InsufficientBalance;
				walletTransactionResult.ItemId = id;
				walletTransactionResult.BalanceChange = 0;
				walletTransactionResult.CurrencyAmountShortage = cost - balance;
				WalletTransactionResult transactionResult = walletTransactionResult;
				FinishProductPurchase(transactionResult, m_PendingPurchaseResult);
				yield break;
			}
			if (transactionId == null)
			{
				// The journal entry records the product and transaction id, so that ProcessJournal
				// can retry after an interruption.
				m_PendingTransactionId = WalletTransactionManager.GenerateTransactionId();
				TransactionJournalUtil.WriteJournal("IAPTransactionJournal", id, m_PendingTransactionId);
			}
		}
		else
		{
			Log.Warning("PurchaseProduct", "Unable to retrieve wallet balance.  Assume connectivity issue and prevent purchase.");
			walletTransactionResult = new WalletTransactionResult();
			walletTransactionResult.Error = WalletTransactionResult.TransactionError.NetworkFailure;
			walletTransactionResult.ItemId = id;
			walletTransactionResult.BalanceChange = 0;
			WalletTransactionResult transactionResult2 = walletTransactionResult;
			FinishProductPurchase(transactionResult2, m_PendingPurchaseResult);
		}
	}

	private void OnSaveCompleted(SaveCompletedEvent e)
	{
		// Runs only while a transaction id from PurchaseProduct is pending.
		if (!string.IsNullOrEmpty(m_PendingTransactionId))
		{
			StartCoroutine(PostSavePurchaseProduct());
		}
	}

	private IEnumerator PostSavePurchaseProduct()
	{
		// The closure reads the field when it runs, not when it is created.
		Action<WalletTransactionResult> onCompleteClosure = delegate(WalletTransactionResult transactionResult)
		{
			OnPurchaseComplete(transactionResult, m_PendingPurchaseResult);
		};
		WalletTransactionManager.PurchaseProduct(m_PendingPurchaseProduct.ID, m_PendingTransactionId, onCompleteClosure);
		// FinishProductPurchase sets Completed, which releases this loop.
		while (m_PurchaseStatus == PurchaseStatus.InProgress)
		{
			yield return null;
		}
		// Writes the string "null" to erase the journal on both local and server stores.
		zCurrentUser.instance.setString("IAPTransactionJournal", "null", UserDataStore.LocalAndServer);
		Log.Info("PurchaseProduct", "Erasing journal");
		ZEventSystem.Raise(new CoinPurchaseCompletedEvent(m_PendingTransactionId, m_PendingPurchaseProduct.ID, m_PendingPurchaseResult));
		if (m_PendingPurchaseCallback != null)
		{
			m_PendingPurchaseCallback(m_PendingPurchaseResult);
		}
		// The reset happens after the callback, so the callback still sees the pending result.
		m_PendingTransactionId = null;
		m_PendingPurchaseProduct = null;
		m_PendingPurchaseResult = null;
		m_PendingPurchaseCallback = null;
	}

	/// <summary>
	/// Callback for WalletBalanceService; releases the wait loop in PurchaseProduct.
	/// </summary>
	private void OnGetWalletBalanceComplete(bool success)
	{
		m_GetBalanceComplete = true;
		m_GetBalanceSuccessful = success;
	}

	private void OnPurchaseComplete(WalletTransactionResult transactionResult, CPurchaseResult purchaseResult)
	{
		// The wallet callback is marshalled to the main thread before any event is raised or user
		// data is touched.
		Samite.DispatchToMainThread(delegate
		{
			FinishProductPurchase(transactionResult, purchaseResult);
		});
	}

	private void FinishProductPurchase(WalletTransactionResult transactionResult, CPurchaseResult purchaseResult)
	{
		ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));
		if (transactionResult.Success)
		{
			Log.Info("FinishProductPurchase", "Successfully purchased product {0}", transactionResult.ItemId);
			purchaseResult.m_oPurchaseResult = PurchaseResult.Success;
			// BalanceChange is stored as an absolute value. A change of -250 records 250 cents,
			// which is added to CoinsSpent and then saved.
			purchaseResult.m_nTotalPurchaseCents = Math.Abs(transactionResult.BalanceChange);
			zCurrentUser.instance.addInt("CoinsSpent", purchaseResult.m_nTotalPurchaseCents, 0, UserDataStore.LocalAndServer);
			zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Purchased product with coins");
			string tradCurr = Math.Abs(transactionResult.TrueCurrencyChange).ToString();
			string grindCurr = Math.Abs(transactionResult.GrindCurrencyChange).ToString();
			AnalyticsService.LogEvent_PremiumCurrencyPurchase(purchaseResult.m_nTotalPurchaseCents.ToString(), tradCurr, grindCurr, transactionResult.ItemId);
		}
		else
		{
			Log.Warning("FinishProductPurchase", "Failed to purchase product {0}", transactionResult.ItemId);
			if (transactionResult.Error == WalletTransactionResult.TransactionError.InsufficientBalance)
			{
				// Opens the coin store with the shortage amount. It is not a modal dialog.
				ZEventSystem.Raise(new ShowCoinStoreEvent(false, transactionResult.CurrencyAmountShortage));
				purchaseResult.m_oPurchaseResult = PurchaseResult.FailedNoFunds;
			}
			else if (transactionResult.Error == WalletTransactionResult.TransactionError.InvalidTransaction)
			{
				ZEventSystem.Raise(new ShowConnectionRequiredEvent());
				purchaseResult.m_oPurchaseResult = PurchaseResult.InvalidID;
			}
			else if (transactionResult.Error == WalletTransactionResult.TransactionError.Unknown)
			{
				// An Unknown error is reported to the caller as Success, with the cents taken from
				// BalanceChange.
				purchaseResult.m_oPurchaseResult = PurchaseResult.Success;
				purchaseResult.m_nTotalPurchaseCents = Math.Abs(transactionResult.BalanceChange);
				Log.Info("FinishProductPurchase", "Purchase failed for unknown reason. Granting product for now and will retry later {0}", transactionResult.ItemId);
			}
			else if (transactionResult.Error == WalletTransactionResult.TransactionError.NetworkFailure)
			{
				Log.Info("FinishProductPurchase", "Connection Lost for purchase {0}", transactionResult.Error.ToString());
				ZEventSystem.Raise(new IAPFailedForNetwork());
				ZEventSystem.Raise(new DisplayOkSystemDialog(PetsLocalization.Get("strings", "#Offline_NoSpend_Title"), PetsLocalization.Get("strings", "#Offline_NoSpend_Desc"), string.Empty));
			}
			else
			{
				Log.Info("FinishProductPurchase", "Purchase failed for {0}", transactionResult.Error.ToString());
				ZEventSystem.Raise(new DisplayOkSystemDialog(PetsLocalization.Get("strings", "#Purchase_Failed_Title"), PetsLocalization.Get("strings", "#IAP_PurchaseFailed"), string.Empty));
			}
		}
		// Every path through this method releases the purchase lock.
		m_PurchaseStatus = PurchaseStatus.Completed;
	}

	private void ProcessJournal()
	{
		string iD = null;
		string transactionId = null;
		TransactionJournalUtil.GetJournalInfo("IAPTransactionJournal", ref iD, ref transactionId);
		// Resumes a purchase only when both the product and the transaction id were read from the
		// journal; no callback is passed.
		if (iD != null && transactionId != null)
		{
			tryPurchaseProduct(iD, transactionId, null);
		}
	}
}

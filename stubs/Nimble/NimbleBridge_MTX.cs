// Stand-in for EA Nimble's MTX bridge (NimbleBridge_MTX, NimbleBridge_MTXCatalogItem, NimbleBridge_MTXTransaction):
// a store that lists the products it is configured with and never takes payment. Every purchase answers cancelled,
// unless a test first calls NimbleBridge_MTX.StandInCompleteNextPurchase().
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

public delegate void MTXTransactionCallback(NimbleBridge_MTXTransaction transaction);

public class NimbleBridge_MTXCatalogItem
{
	public enum Type
	{
		NON_CONSUMABLE,
		CONSUMABLE,
	}

	private readonly string m_Sku;
	private readonly float m_Price;
	private readonly string m_Description;
	private readonly Type m_Type;

	public NimbleBridge_MTXCatalogItem(string sku, float price, Type itemType, string description)
	{
		m_Sku = sku;
		m_Price = price;
		m_Type = itemType;
		m_Description = description ?? string.Empty;
	}

	public string GetSku()
	{
		return m_Sku;
	}

	public string GetPriceWithCurrencyAndFormat()
	{
		return "$" + m_Price.ToString("0.00", CultureInfo.InvariantCulture);
	}

	public string GetDescription()
	{
		return m_Description;
	}

	public Type GetItemType()
	{
		return m_Type;
	}

	internal float Price
	{
		get { return m_Price; }
	}
}

public class NimbleBridge_MTXTransaction : IDisposable
{
	internal enum State
	{
		Failed,
		Purchased,
		Granted,
		Finalized,
	}

	private readonly string m_TransactionId;
	private readonly string m_Sku;
	private readonly float m_Price;
	private readonly NimbleBridge_Error m_Error;
	private readonly string m_Receipt;
	private readonly Dictionary<string, object> m_AdditionalInfo;

	internal State CurrentState { get; set; }

	internal NimbleBridge_MTXTransaction(string transactionId, string sku, float price, bool paid)
	{
		m_TransactionId = transactionId;
		m_Sku = sku;
		m_Price = price;
		if (paid)
		{
			CurrentState = State.Purchased;
			m_Receipt = "stand-in-signature:" + transactionId;
			Dictionary<string, object> purchaseData = new Dictionary<string, object>
			{
				{ "orderId", transactionId },
				{ "productId", sku },
				{ "purchaseState", 0 },
				{ "purchaseToken", "stand-in-token:" + transactionId },
			};
			m_AdditionalInfo = new Dictionary<string, object>
			{
				{ "purchaseData", JsonConvert.SerializeObject(purchaseData) },
			};
		}
		else
		{
			CurrentState = State.Failed;
			m_Error = new NimbleBridge_Error(NimbleBridge_Error.Code.STORE_PURCHASE_CANCELLED, "Purchase cancelled: the stand-in store takes no payment.");
		}
	}

	internal bool IsPaid
	{
		get { return m_Error == null; }
	}

	public void Dispose()
	{
	}

	public NimbleBridge_Error GetError()
	{
		return m_Error ?? NimbleBridge_Error.None;
	}

	public string GetTransactionId()
	{
		return m_TransactionId;
	}

	public string GetReceipt()
	{
		return m_Receipt;
	}

	public float GetPriceDecimal()
	{
		return m_Price;
	}

	public string GetItemSku()
	{
		return m_Sku;
	}

	public Dictionary<string, object> GetAdditionalInfoDictionary()
	{
		return m_AdditionalInfo == null ? null : new Dictionary<string, object>(m_AdditionalInfo);
	}
}

public class NimbleBridge_MTX
{
	public const string kRefreshCatalogFinished = "nimble.notification.mtx.refreshcatalogfinished";
	public const string kTransactionsRecovered = "nimble.notification.mtx.transactionsrecovered";

	private static readonly NimbleBridge_MTX s_Instance = new NimbleBridge_MTX();
	private static readonly object s_Lock = new object();
	private static readonly List<NimbleBridge_MTXCatalogItem> s_Catalog = new List<NimbleBridge_MTXCatalogItem>();
	private static readonly List<NimbleBridge_MTXTransaction> s_Open = new List<NimbleBridge_MTXTransaction>();
	private static readonly List<string> s_Finalized = new List<string>();
	private static int s_PaidPurchasesAllowed;
	private static int s_NextId;

	public static NimbleBridge_MTX GetComponent()
	{
		return s_Instance;
	}

	#region Stand-in controls (not Nimble's API; for the host and tests)

	// Adds a product to the catalog that GetAvailableCatalogItems and a catalog refresh report
	// (e.g. the skus and prices the app config's mtxProducts name).
	public static void StandInAddCatalogItem(string sku, float price, bool consumable = true, string description = null)
	{
		lock (s_Lock)
		{
			s_Catalog.RemoveAll(item => item.GetSku() == sku);
			NimbleBridge_MTXCatalogItem.Type type = consumable ? NimbleBridge_MTXCatalogItem.Type.CONSUMABLE : NimbleBridge_MTXCatalogItem.Type.NON_CONSUMABLE;
			s_Catalog.Add(new NimbleBridge_MTXCatalogItem(sku, price, type, description));
		}
	}

	// The only way to a paid purchase: the next PurchaseItem call succeeds, handing its callbacks a transaction with
	// a receipt ("stand-in-signature:<id>") and Google-style "purchaseData" in its additional info.
	public static void StandInCompleteNextPurchase()
	{
		lock (s_Lock)
		{
			s_PaidPurchasesAllowed++;
		}
	}

	// Makes a paid, unfinished transaction (as if the app had quit mid-purchase): it is listed by
	// GetPendingTransactions/GetRecoveredTransactions and "nimble.notification.mtx.transactionsrecovered" is posted.
	// Returns its transaction id.
	public static string StandInAddUnfinishedTransaction(string sku)
	{
		NimbleBridge_MTXTransaction transaction;
		lock (s_Lock)
		{
			transaction = new NimbleBridge_MTXTransaction(NewTransactionId(), sku, PriceOf(sku), true);
			s_Open.Add(transaction);
		}
		NimbleBridge_NotificationCenter.StandInPost(kTransactionsRecovered, new Dictionary<string, object>());
		return transaction.GetTransactionId();
	}

	// The ids of the transactions the game has finalized, in order.
	public static IList<string> StandInFinalizedTransactionIds
	{
		get
		{
			lock (s_Lock)
			{
				return new List<string>(s_Finalized);
			}
		}
	}

	public static void StandInReset()
	{
		lock (s_Lock)
		{
			s_Catalog.Clear();
			s_Open.Clear();
			s_Finalized.Clear();
			s_PaidPurchasesAllowed = 0;
		}
	}

	#endregion

	public NimbleBridge_MTXCatalogItem[] GetAvailableCatalogItems()
	{
		lock (s_Lock)
		{
			return s_Catalog.ToArray();
		}
	}

	public void RefreshAvailableCatalogItems()
	{
		Dictionary<string, object> userData = new Dictionary<string, object>();
		lock (s_Lock)
		{
			if (s_Catalog.Count > 0)
			{
				userData["result"] = "1";
			}
			else
			{
				userData["result"] = "0";
				userData["error"] = new Dictionary<string, object> { { "reason", "no products are configured in the stand-in store" } };
			}
		}
		NimbleBridge_NotificationCenter.StandInPost(kRefreshCatalogFinished, userData);
	}

	public NimbleBridge_Error PurchaseItem(string sku, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback)
	{
		NimbleBridge_MTXTransaction transaction;
		lock (s_Lock)
		{
			if (s_Open.Exists(t => t.IsPaid))
			{
				return new NimbleBridge_Error(NimbleBridge_Error.Code.MTX_PENDING_TRANSACTIONS, "There are unfinished paid transactions.");
			}
			bool paid = s_PaidPurchasesAllowed > 0;
			if (paid)
			{
				s_PaidPurchasesAllowed--;
			}
			transaction = new NimbleBridge_MTXTransaction(NewTransactionId(), sku, PriceOf(sku), paid);
			s_Open.Add(transaction);
		}
		if (transaction.IsPaid)
		{
			Deliver(receiptCallback, transaction);
		}
		Deliver(purchaseCallback, transaction);
		return NimbleBridge_Error.None;
	}

	public NimbleBridge_Error ResumeTransaction(string transactionId, MTXTransactionCallback receiptCallback, MTXTransactionCallback purchaseCallback, MTXTransactionCallback itemGrantedCallback, MTXTransactionCallback finalizeCallback)
	{
		NimbleBridge_MTXTransaction transaction = FindOpen(transactionId);
		if (transaction == null)
		{
			return new NimbleBridge_Error(NimbleBridge_Error.Code.MTX_UNRECOGNIZED_TRANSACTION, "Unknown transaction " + transactionId);
		}
		if (transaction.CurrentState == NimbleBridge_MTXTransaction.State.Granted)
		{
			Deliver(itemGrantedCallback, transaction);
		}
		else
		{
			Deliver(purchaseCallback, transaction);
		}
		return NimbleBridge_Error.None;
	}

	public NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type itemType, MTXTransactionCallback callback)
	{
		NimbleBridge_MTXTransaction transaction = FindOpen(transactionId);
		if (transaction == null)
		{
			return new NimbleBridge_Error(NimbleBridge_Error.Code.MTX_UNRECOGNIZED_TRANSACTION, "Unknown transaction " + transactionId);
		}
		if (!transaction.IsPaid)
		{
			return new NimbleBridge_Error(NimbleBridge_Error.Code.MTX_ITEM_NOT_OWNED_ERROR, "Transaction " + transactionId + " was not paid.");
		}
		lock (s_Lock)
		{
			transaction.CurrentState = NimbleBridge_MTXTransaction.State.Granted;
		}
		Deliver(callback, transaction);
		return NimbleBridge_Error.None;
	}

	public NimbleBridge_Error FinalizeTransaction(string transactionId, MTXTransactionCallback callback)
	{
		NimbleBridge_MTXTransaction transaction = FindOpen(transactionId);
		if (transaction == null)
		{
			return new NimbleBridge_Error(NimbleBridge_Error.Code.MTX_UNRECOGNIZED_TRANSACTION, "Unknown transaction " + transactionId);
		}
		lock (s_Lock)
		{
			transaction.CurrentState = NimbleBridge_MTXTransaction.State.Finalized;
			s_Open.Remove(transaction);
			s_Finalized.Add(transactionId);
		}
		Deliver(callback, transaction);
		return NimbleBridge_Error.None;
	}

	public NimbleBridge_MTXTransaction[] GetPendingTransactions()
	{
		return PaidOpenTransactions();
	}

	public NimbleBridge_MTXTransaction[] GetRecoveredTransactions()
	{
		return PaidOpenTransactions();
	}

	private static NimbleBridge_MTXTransaction[] PaidOpenTransactions()
	{
		lock (s_Lock)
		{
			return s_Open.FindAll(t => t.IsPaid).ToArray();
		}
	}

	private static NimbleBridge_MTXTransaction FindOpen(string transactionId)
	{
		lock (s_Lock)
		{
			return s_Open.Find(t => t.GetTransactionId() == transactionId);
		}
	}

	private static float PriceOf(string sku)
	{
		NimbleBridge_MTXCatalogItem item = s_Catalog.Find(i => i.GetSku() == sku);
		return item == null ? 0f : item.Price;
	}

	private static string NewTransactionId()
	{
		s_NextId++;
		return "stand-in-transaction-" + s_NextId.ToString(CultureInfo.InvariantCulture);
	}

	private static void Deliver(MTXTransactionCallback callback, NimbleBridge_MTXTransaction transaction)
	{
		if (callback != null)
		{
			NimbleBridge_StandIn.Enqueue(() => callback(transaction));
		}
	}
}

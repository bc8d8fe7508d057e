/*
 * Runs in-app purchases: it builds a price-sorted product list from app config, merges store
 * catalog data (formatted price, description, type) keyed by SKU, and runs one purchase or
 * recovered transaction at a time. Initialize loads the products, installs the Nimble and
 * game-event listeners, and starts a coroutine that keeps asking for the store catalog until
 * OnMTXNotification reports a successful refresh. A purchase runs through PurchaseIAP,
 * InAppPurchase.StartPurchase, OnInAppPurchaseComplete and IapPurchaseFinished, which notifies
 * callbacks, updates user stats, shows a dialog and then resumes the next recovered transaction.
 * m_CurrentPurchase is the busy flag that both new purchases and recovered transactions check.
 * Bundled gifts are a separate queue of gift lists that is saved to and rebuilt from user data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using WelmeRa;
using leash.core.config;
using leash.core.config.model;
using leash.core.subsystems;
using leash.core.network;
using leash.core.threading;
using leash.core.killswitches;
using leash.core.swrve;
using leash.core.logging;
using leash.persistence;
using leash.game.usermanager;
using leash.core.time;
using leash.game;
using leash.game.ui;
using leash.game.state;



namespace leash.core.iap
{
	public class IAPManager : IIAPManager, ISubsystem
	{
		public const string kBundledGiftSource = "IAPBundledGift";

		/// <summary>
		/// LoadBundledGifts reads the queue with this key and store, and SaveBundledGifts writes it
		/// with the same pair, so the saved table is the one read back.
		/// </summary>
		public const string kBundledGiftsKey = "IAPBundledGifts";
		public const UserDataStore kBundledGiftDataStore = UserDataStore.Local;

		public static readonly int kValidationTimeoutSeconds = 7;

		/// <summary>
		/// Recovered transactions waiting to be resumed. ResumeTransactions rebuilds it and
		/// ProcessRecoveredTransactionsQueue drains it one entry at a time, both through
		/// Queue.Synchronized wrappers; null means there is no recovery batch.
		/// </summary>
		System.Collections.Queue m_RecoveredTransactions;
		/// <summary>
		/// TriggerImmediateProductInformationRetrieval sets this so the retrieval loop skips its
		/// 90-second wait on the next frame with network; the loop clears it once a retrieval
		/// starts.
		/// </summary>
		bool m_bRetrieveProductInformationImmediately = false;

		/// <summary>
		/// Catalog retrieval state. RetrieveProductInformationLoop ends only at
		/// RetrieveProductInformationSuccess, and only HandleRetrieveProductData moves the state
		/// out of RetrievingProductInformation.
		/// </summary>
		State m_CurState = State.Idle;

		/// <summary>
		/// Store data keyed by SKU; UpdateItems adds or overwrites entries and nothing removes
		/// them, so a SKU missing from a later refresh keeps its last values.
		/// </summary>
		Dictionary<String, NimbleCatalogItem> m_NimbleCatalogItems = new Dictionary<String, NimbleCatalogItem>();
		/// <summary>
		/// Non-null while a purchase or a recovered transaction is in flight; IsPurchasing reads it
		/// and IapPurchaseFinished sets it back to null.
		/// </summary>
		InAppPurchase m_CurrentPurchase = null;
		/// <summary>
		/// One-shot callback for the purchase started by PurchaseIAP, cleared after it is called.
		/// When it is null, for example for recovered transactions, successful results go to the
		/// default callback instead.
		/// </summary>
		IAPCompleteCallback m_IAPPurchaseCallback = null;
		IAPPurchaseCompleteDefaultCallback m_DefaultPurchaseCompleteCallback = null;
		/// <summary>
		/// FIFO of gift bundles. Contains and Remove match lists by reference, so callers must pass
		/// back the same list instance that PeekNextBundledGift returned.
		/// </summary>
		List<List<BundledGift>> m_pBundledGiftQueue = new List<List<BundledGift>>();

		bool m_BillingSupported = true;
		bool m_RecoverQueued = false;
		private INimbleListener m_listener;
		private ZEventBank m_EventBank;
		/// <summary>
		/// Counts keep-alive starts so the service is stopped only when the count returns to zero.
		/// IapPurchaseFinished also decrements for purchases that ended before the service was
		/// started, so the count is clamped back to zero there.
		/// </summary>
		private int m_KeepAliveServiceStartedCount = 0;

		public List<InAppPurchaseProduct> IAPProducts { get; private set; }

		private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "IAPManager");
		private static LogEmitter Log { get { return s_LogEmitter; } }

		/// <summary>
		/// True while the SYNERGY kill switch is present; this stops the catalog loop from starting
		/// and is passed to the early purchase check.
		/// </summary>
		private bool SynergyDisabled
		{
			get { return Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.SYNERGY); }
		}

		/// <summary>
		/// The Nimble listener is installed before the retrieval loop starts, because the loop only
		/// leaves RetrievingProductInformation when OnMTXNotification reports the refresh result.
		/// </summary>
		public IEnumerator Initialize(SubsystemContainer container)
		{
			LoadMtxProducts();

			// If the store catalog already has items, UpdateItems sorts the list; otherwise the
			// config products are sorted directly, so IAPProducts is ordered by price either way.
			if (!UpdateItems(false))
				UpdateIAPs();

			m_BillingSupported = PlatformHasIAP();
			InstallNimbleListener(container);
			InstallEventListeners();

			if (m_BillingSupported && !SynergyDisabled)
				GameSystems.Get<leash.game.ICoroutineManager>().StartCoroutine(RetrieveProductInformationLoop());

			// LocalLoad reads bundled gifts from user data, so it is deferred until player prefs
			// have loaded; it then raises IAPInitializedEvent.
			WelmeRa.PlayerPrefs.Instance.ExecuteAfterLoad(new WelmeRa.PlayerPrefsSubsystem.DeferredLoadDelegate(LocalLoad));

			// Reports success at once; catalog retrieval goes on in the background coroutine.
			yield return InitializeResult.Success;
		}

		public Type[] GetDependencies()
		{
			return new Type[] {
				typeof(IGAEServiceSubsystem), 
				typeof(ISwrve), 
				typeof(INimble), 
				typeof(WelmeRa.IPlayerPrefs), 
				typeof(IUserManager), 
				typeof(ISamiteSubsystem)};
		}

		/// <summary>
		/// Shutdown relies on Initialize having run, because m_listener and m_EventBank are created
		/// only there.
		/// </summary>
		public void Shutdown()
		{
			m_listener.Dispose();
			m_EventBank.RemoveAll();
		}

		/// <summary>
		/// Config or catalog changes rebuild IAPProducts from app config and re-sort it; the store
		/// data in m_NimbleCatalogItems is kept separately and is left as it is.
		/// </summary>
		private void OnSwrveResourcesUpdatedEvent(SwrveResourcesUpdatedEvent e) { LoadMtxProducts(); UpdateIAPs(); }
		private void OnCatalogDownloaded(CatalogDownloadedEvent e) { LoadMtxProducts(); UpdateIAPs(); }
		/// <summary>
		/// Entering the map state retries recovery, because ResumeTransactions does nothing in any
		/// other game state.
		/// </summary>
		private void OnGameStateEvent(GameStateEvent e) { if (e.state == eStates.map) TriggerTransactionRecovery(); }

		/// <summary>
		/// Linear scan that returns the first match, or null; PurchaseIAP turns null into
		/// ProductsNotRetrievedYet.
		/// </summary>
		public InAppPurchaseProduct GetIAPProduct(String sIdentifier)
		{
			foreach (InAppPurchaseProduct product in IAPProducts)
			{
				if (product.Identifier == sIdentifier)
					return product;
			}

			return null;
		}

		public InAppPurchaseProduct GetIAPProductFromGoogleId(string id)
		{
			foreach (InAppPurchaseProduct product in IAPProducts)
			{
				if (product.Google_ID == id)
					return product;
			}

			return null;
		}

		/// <summary>
		/// The flag is set first because ResumeTransactions does nothing unless m_RecoverQueued is
		/// true.
		/// </summary>
		public void RecoverTransactionsAtStartup()
		{
			// Do a first pass at resuming any purchases
			m_RecoverQueued = true;
			TriggerTransactionRecovery();
		}

		public bool IsPurchasing()
		{
			// We are busy if there is already a purchase in progress
			return m_CurrentPurchase != null;
		}

		/// <summary>
		/// The callback is stored before the product lookup so early failures still reach it
		/// through IapPurchaseFinished. If StartPurchase cannot start, completion runs
		/// synchronously with purchaseItemFailure true, which lets a pending-transactions failure
		/// trigger recovery.
		/// </summary>
		public void PurchaseIAP(String sIdentifier, IAPCompleteCallback callback)
		{
			// Returns without calling the new callback, so a rejected caller gets no result.
			if (IsPurchasing())
			{
				Log.Info("PurchaseIAP", "already purchasing: {0}", m_CurrentPurchase.Product.Identifier);
				return;
			}

			Log.Info("PurchaseIAP", "Starting purchase for SKU: {0}", sIdentifier);
			m_IAPPurchaseCallback = callback;

			InAppPurchaseProduct purchaseProduct = GetIAPProduct(sIdentifier);
			if (purchaseProduct == null)
			{
				// m_CurrentPurchase stays null on this path, so the manager is not left busy.
				IapPurchaseFinished(InAppPurchaseResult.MakeFail(null, PurchaseFailReason.ProductsNotRetrievedYet, string.Format("[Client] Could not find IAP {0}", sIdentifier)), false);
				return;
			}

			// A non-null early result, derived from the product and the kill switch, ends the
			// purchase before the store is contacted.
			InAppPurchaseResult earlyResult = InAppPurchase.GetEarlyInAppPuchaseResult(purchaseProduct, SynergyDisabled);

			if (earlyResult != null)
			{
				IapPurchaseFinished(earlyResult, false);
				return;
			}

			m_CurrentPurchase = new InAppPurchase();
			m_CurrentPurchase.SetProduct(purchaseProduct);

			ZEventSystem.Raise(new ShowBusyDialogEvent(true, false, true));
			// Paired with the decrement in IapPurchaseFinished.
			m_KeepAliveServiceStartedCount++;
			RenrobexPlugin.Instance.StartKeepAliveService();

			Log.Info("PurchaseIAP", "Calling Nimble PurchaseItem");

			bool purchaseItemStarted = m_CurrentPurchase.StartPurchase(OnInAppPurchaseComplete);
			if (!purchaseItemStarted)
			{
				OnInAppPurchaseComplete(m_CurrentPurchase, true);
			}
		}

		/// <summary>
		/// Gives the formatted price from the last catalog refresh; returns false until UpdateItems
		/// has seen this SKU.
		/// </summary>
		public bool TryGetNimbleCatalogItemLocalPrice(string productSku, out string localPrice)
		{
			NimbleCatalogItem nimbleCatalogItem;
			if (m_NimbleCatalogItems.TryGetValue(productSku, out nimbleCatalogItem))
			{
				localPrice = nimbleCatalogItem.LocalPrice;
				return true;
			}
			localPrice = null;
			return false;
		}

		public NimbleCatalogItem TryGetNimbleCatalogItem(string productSku)
		{
			if (m_NimbleCatalogItems.ContainsKey(productSku))
				return m_NimbleCatalogItems[productSku];
			
			return null;
		}

		public void SetDefaultIAPPurchaseCompleteCallback(IAPPurchaseCompleteDefaultCallback callback)
		{
			m_DefaultPurchaseCompleteCallback = callback;
		}

		/// <summary>
		/// LoadBundledGifts passes true while it rebuilds the queue, because SaveBundledGifts
		/// writes the whole queue and a save in mid-load would store only part of it.
		/// </summary>
		public void QueueBundledGift(List<BundledGift> pGiftBundle, bool bFromLoad = false)
		{
			if (pGiftBundle == null)
				return;
			m_pBundledGiftQueue.Add(pGiftBundle);
			if (!bFromLoad)
				SaveBundledGifts();
		}

		public List<BundledGift> PeekNextBundledGift()
		{
			if (m_pBundledGiftQueue.Count > 0)
			{
				return m_pBundledGiftQueue[0];
			}
			return null;
		}

		/// <summary>
		/// Membership is by list reference, not by gift contents.
		/// </summary>
		public bool CanAcceptBundledGift(List<BundledGift> pGiftBundle)
		{
			return (pGiftBundle != null && m_pBundledGiftQueue.Contains(pGiftBundle));
		}

		/// <summary>
		/// Removes the first occurrence by reference and saves; a bundle that is not queued returns
		/// false without saving, so accepting the same bundle twice fails the second time.
		/// </summary>
		public bool BundledGiftAccepted(List<BundledGift> pGiftBundle)
		{
			if (pGiftBundle != null && m_pBundledGiftQueue.Remove(pGiftBundle))
			{
				SaveBundledGifts();
				return true;
			}
			return false;
		}

		/// <summary>
		/// The handler removes itself so it runs once per deferral; TriggerTransactionRecovery adds
		/// it again if there is still no session.
		/// </summary>
		private void OnAuthenticationSuccess(AuthenticationSuccessEvent authenticationEvent)
		{
			ZEventSystem.RemoveListener<AuthenticationSuccessEvent>(OnAuthenticationSuccess);
			TriggerTransactionRecovery();
			
			//start retrying if we were at 0 & are logged in, in case we were set to 0 while at max retries but then we later logged in
			zSingleton<RetryTXsCoroutine>.Instance.Start();
		}

		/// <summary>
		/// Recovered transactions wait while a purchase is active, so every completion goes on to
		/// resume the next queued one.
		/// </summary>
		private void OnInAppPurchaseComplete(InAppPurchase purchase, bool purchaseItemFailure)
		{
			IapPurchaseFinished(purchase.Result, purchaseItemFailure);
			ProcessRecoveredTransactionsQueue();
		}

		/// <summary>
		/// The config price string is kept as DefinitionsPrice and parsed into Dollars for sorting.
		/// A string that does not parse leaves Dollars at 0: "4.99" gives 4.99, while "" gives 0
		/// and sorts first.
		/// </summary>
		private void LoadMtxProducts()
		{
			IAPProducts = new List<InAppPurchaseProduct>();

			// Load the MTX product configs

			List<MtxProduct> mtxProducts = GameSystems.Get<leash.core.network.IGAEServiceSubsystem>().AppConfig.mtxProducts;
			List<IDefinitionVariant> productVariants = ConfigUtilities.ConvertToVariants(mtxProducts);
			Func<IDefinitionVariant, InAppPurchaseProduct> convertToInAppPurchaseProduct = (IDefinitionVariant definitionVariant) =>
			{
				MtxProduct mtxProduct = (MtxProduct)definitionVariant;
				return new InAppPurchaseProduct(mtxProduct);
			};
			IAPProducts = ConfigUtilities.ProcessDefinitionVariants<InAppPurchaseProduct>(productVariants, convertToInAppPurchaseProduct);
			foreach(InAppPurchaseProduct item in IAPProducts)
			{
				item.DefinitionsPrice = item.Price;
				float d;
				float.TryParse(item.Price, out d);
				item.Dollars = d;
			}
		}

		private void UpdateIAPs()
		{
			// Sort the IAP list by lowest price first
			IAPProducts.Sort(delegate(InAppPurchaseProduct x, InAppPurchaseProduct y) { return x.Dollars.CompareTo(y.Dollars); });
		}

		/// <summary>
		/// Success means the store returned at least one item. Only a refresh call reports the
		/// outcome to the retrieval state; the startup call just picks the sort path in Initialize.
		/// </summary>
		private bool UpdateItems(bool fromRefresh)
		{
			NimbleBridge_MTXCatalogItem[] catalogItems = NimbleBridge_MTX.GetComponent().GetAvailableCatalogItems();

			if (catalogItems.Length > 0)
			{
				foreach (NimbleBridge_MTXCatalogItem item in catalogItems)
				{

					string productSku = item.GetSku();
					string localPrice = item.GetPriceWithCurrencyAndFormat();
					string description = item.GetDescription();
					int itemType = (int)item.GetItemType();

					if (!m_NimbleCatalogItems.ContainsKey(productSku))
						m_NimbleCatalogItems.Add(productSku, new NimbleCatalogItem());

					m_NimbleCatalogItems[productSku].Description = description;
					m_NimbleCatalogItems[productSku].LocalPrice = localPrice;
					m_NimbleCatalogItems[productSku].Type = itemType;
				}

				UpdateIAPs();
			}

			bool success = catalogItems.Length > 0;

			//processing status of response received from API for Refreshing Prices.. This is not triggered on app load
			if (fromRefresh)
				HandleRetrieveProductData(success);

			return success;
		}

		private void TriggerImmediateProductInformationRetrieval()
		{
			m_bRetrieveProductInformationImmediately = true;
		}

		/// <summary>
		/// Each frame it checks network and time, starts a retrieval when both allow, then yields
		/// until the notification moves the state out of RetrievingProductInformation. After a
		/// failure the next try is 90 seconds later: a failure at t retries at t+90s unless the
		/// immediate flag is set sooner.
		/// </summary>
		private IEnumerator RetrieveProductInformationLoop()
		{
			// Runs only from Idle, so a second start exits at once.
			if (m_CurState != State.Idle)
				yield break;

			Log.Info("RetrieveProductInformationLoop", "Starting catalog retrieval loop");

			DateTime oNextCheckTime = AppTime.Now;
			while (m_CurState != State.RetrieveProductInformationSuccess)
			{
				bool isNetworkReachable = Application.internetReachability != NetworkReachability.NotReachable;
				bool isNextCheckTime = AppTime.Now >= oNextCheckTime;
				bool retrieveProductInfo = isNetworkReachable && (isNextCheckTime || m_bRetrieveProductInformationImmediately);

				if (!retrieveProductInfo)
				{
					yield return null;
					continue;
				}

				m_bRetrieveProductInformationImmediately = false;

				RetrieveProductInformation();

				while (m_CurState == State.RetrievingProductInformation)
				{
					yield return null;
				}

				if (m_CurState == State.RetrieveProductInformationFail)
				{
					Log.Warning("RetrieveProductInformationLoop", "m_CurState: " + State.RetrieveProductInformationFail);

					// Try later. A minute and a half is enough, since the amount of request is limited by Google.
					oNextCheckTime = AppTime.Now.AddSeconds(90);
				}
			}
		}

		/// <summary>
		/// The result comes back later through OnMTXNotification, which calls UpdateItems(true) or
		/// HandleRetrieveProductData(false).
		/// </summary>
		private void RetrieveProductInformation()
		{
			if (!m_BillingSupported)
			{
				Log.Warning("RetrieveProductInformation", "Billing not supported");
				return;
			}

			if (m_CurState == State.RetrievingProductInformation)
			{
				Log.Info("RetrieveProductInformation", "Already retrieving catalog items");
				return;
			}

			Log.Info("RetrieveProductInformation", "m_CurState: "+State.RetrievingProductInformation);
			m_CurState = State.RetrievingProductInformation;
			NimbleBridge_MTX.GetComponent().RefreshAvailableCatalogItems();
		}

		private void HandleRetrieveProductData(bool bSuccess)
		{
			if (bSuccess)
				m_CurState = State.RetrieveProductInformationSuccess;
			else
				m_CurState = State.RetrieveProductInformationFail;

			Log.Info("HandleRetrieveProductData", "m_CurState: {0}", m_CurState.ToString());
		}

		/// <summary>
		/// Completed and CompletedAsync both count as success. On success with a product it adds
		/// one to IAPCount and stamps IAPLastDate in local and server data. SupersededTransaction
		/// and NonCriticalInterruption return before the confirmation dialog; every other result
		/// shows it, with quantity 0 when there is no product.
		/// </summary>
		private void IapPurchaseFinished(InAppPurchaseResult result, bool purchaseItemFailure)
		{
			bool success = (result.Status == PurchaseStatus.Completed || result.Status == PurchaseStatus.CompletedAsync);

			// Hide the busy symbol
			ZEventSystem.Raise(new ShowBusyDialogEvent(false, false, true));

			// Notify the purchase callbacks
			if (m_IAPPurchaseCallback == null)
			{
				if (success)
				{
					if (m_DefaultPurchaseCompleteCallback != null)
					m_DefaultPurchaseCompleteCallback(result.Product);
				}
			}
			else
			{
				m_IAPPurchaseCallback(success, result.TotalPurchaseCents);
				m_IAPPurchaseCallback = null;
			}
			

			if (success && result.Product != null)
			{
				ICurrentUser currentUser = GameSystems.Get<IUserManager>().currentUser;
				currentUser.addInt("IAPCount", 1, 0, UserDataStore.LocalAndServer);
				currentUser.setDate("IAPLastDate", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK", UserDataStore.LocalAndServer);
				currentUser.save(UserDataStore.LocalAndServer, "Iap Purchase Finished");
			}

			m_KeepAliveServiceStartedCount--;
			if (m_KeepAliveServiceStartedCount == 0)
			{
				RenrobexPlugin.Instance.StopKeepAliveService();
			}
			if (m_KeepAliveServiceStartedCount < 0)
			{
				m_KeepAliveServiceStartedCount = 0;
			}

			ZEventSystem.Raise(new ShowBusyDialogEvent(false, false, true));
			// Cleared before HandleTransactionFailure, because recovery triggered from there
			// reaches ProcessRecoveredTransactionsQueue, which does nothing while a purchase is in
			// flight.
			m_CurrentPurchase = null;

			string sFailureMessage = null;
			if (result.Status == PurchaseStatus.Failed)
			{
				sFailureMessage = GetFailureMessage(result);
				HandleTransactionFailure(result, purchaseItemFailure);
			}

			if (result.ErrorReason == PurchaseFailReason.SupersededTransaction
				|| result.ErrorReason == PurchaseFailReason.NonCriticalInterruption)
				return;

			int totalQuanity = (result.Product != null ? result.Product.Quantity : 0);

			// Bring up a dialog
			GameObject purchaseConfirmDialog = UIPopupManager.Instance.CreateHighPriorityPopup(UIDialogType.PurchaseConfirmation);

			UIPurchaseConfirmDialog purchaseConfirmDialogScript = purchaseConfirmDialog.GetComponent<UIPurchaseConfirmDialog>();
			purchaseConfirmDialogScript.Setup(success, totalQuanity, sFailureMessage); 
		}

		/// <summary>
		/// Maps the fail reason to a localization key; Unknown and any unlisted reason share the
		/// last key.
		/// </summary>
		private string GetFailureMessage(InAppPurchaseResult result)
		{
			switch(result.ErrorReason)
			{
			case PurchaseFailReason.Canceled:
			case PurchaseFailReason.ItemNotOwned:
			case PurchaseFailReason.NonCriticalInterruption:
				return "#IAP_PurchaseFailed";
			case PurchaseFailReason.Offline:
				return "#Offline_NoSpend_Desc";
			case PurchaseFailReason.PendingTransactions:
				return "#IAP_Pending_Transactions";
			case PurchaseFailReason.ItemAlreadyOwned:
				return "#IAP_Item_Already_Owned";
			case PurchaseFailReason.VerificationError:
				return "#IAP_Verification_Error";
			case PurchaseFailReason.TransactionDeferred:
				return "#IAP_Transaction_Deferred";
			case PurchaseFailReason.Unknown:
			default:
				return "#IAP_BillingNotSupported";
			}
		}

		/// <summary>
		/// Only PendingTransactions takes action; every other reason is only logged, at info level
		/// for cancels and interruptions and at error level otherwise.
		/// </summary>
		private void HandleTransactionFailure(InAppPurchaseResult result, bool purchaseItemFailure)
		{
			switch (result.ErrorReason)
			{
			case PurchaseFailReason.ItemNotOwned:
			case PurchaseFailReason.NonCriticalInterruption:
			case PurchaseFailReason.Canceled:
				Log.Info("HandleTransactionFailure", "IAP purchase failed/canceled (non critical): {0}", result.ErrorMessage);
				break;
			case PurchaseFailReason.PendingTransactions:
				// we tried to do a purchase while there were still pending transactions
				HandlePendingTransactions();
				if (purchaseItemFailure)
				{
					// if the purchase Item fails, then we want to handle recover anyway. We don't do this when recover failed becuase it could result in infinite loop
					m_RecoverQueued = true;
					TriggerTransactionRecovery();
				}
				Log.Error("HandleTransactionFailure", "IAP purchase failed (pending transaction): {0}", result.ErrorMessage);
				break;
			default:
				Log.Error("HandleTransactionFailure", "IAP purchase failed: {0}", result.ErrorMessage);
				break;
			}
		}

		/// <summary>
		/// If the IAP purchase is making a call with pending transactions present,
		/// that means those transactions have already been consumed
		/// and need to be finalized with the store using Nimble Finalize Transaction.
		/// Otherwise, the purchase will keep failing as more and more transactions pile up
		/// </summary>
		private void HandlePendingTransactions()
		{
			// Finalization is asynchronous; PendingTransactionFinalized only logs each outcome.
			NimbleBridge_MTXTransaction[] pendingTransactions = NimbleBridge_MTX.GetComponent().GetPendingTransactions();
			foreach (NimbleBridge_MTXTransaction pendingTransaction in pendingTransactions)
			{
				GameSystems.Get<INimble>().FinalizeTransaction( pendingTransaction.GetTransactionId(), (NimbleTransactionCallback) PendingTransactionFinalized);
			}
		}

		private void PendingTransactionFinalized(INimbleTransaction transaction)
		{
			if (transaction.GetError().IsNull())
			{
				IAPManager.Log.Info("PendingTransactionFinalized", "Pending Transaction {0} finalized.", transaction.GetTransactionId());
			}
			else
			{
				IAPManager.Log.Error("PendingTransactionFinalized", "Pending Transaction {0} finalized with Error. Error: {1} Reason : {2}", transaction.GetTransactionId(),
																																	transaction.GetError().GetCode().ToString(),
																																	transaction.GetError().GetReason());
			}
		}

		/// <summary>
		/// With a session it resumes now and starts the retry coroutine; without one it waits for
		/// AuthenticationSuccessEvent.
		/// </summary>
		private void TriggerTransactionRecovery()
		{
			if (Authentication.Session != null)
			{
				ResumeTransactions();
				//start retrying
				zSingleton<RetryTXsCoroutine>.Instance.Start();
			}
			else
			{
				// If we're not logged in yet, defer
				ZEventSystem.AddListener<AuthenticationSuccessEvent>(OnAuthenticationSuccess);
			}
		}

		/// <summary>
		/// Two gates: recovery must be queued and the game must be in the map state. If the state
		/// check fails the flag stays set, so the next map GameStateEvent resumes.
		/// </summary>
		private void ResumeTransactions()
		{
			if (!m_RecoverQueued)
				return;

			if(GameSystems.Get<IGameManager>().gameState != eStates.map)
				return;//dont try to recover during holding states

			m_RecoverQueued = false;
			Log.Info("ResumeTransactions", "Resuming transactions");

			// Any unprocessed entries from an earlier batch are dropped and replaced with the
			// store's current recovered list.
			m_RecoveredTransactions = null;

			NimbleBridge_MTXTransaction[] recoveredTransactions = NimbleBridge_MTX.GetComponent().GetRecoveredTransactions();

			if (recoveredTransactions != null && recoveredTransactions.Length > 0)
			{
				Log.Info("ResumeTransactions", "transactions: {0}", recoveredTransactions.Length);

				// Build our queue
				m_RecoveredTransactions = new System.Collections.Queue();
				// The synchronized wrapper shares the same underlying queue, so these enqueues
				// fill m_RecoveredTransactions.
				System.Collections.Queue threadSafeRecoveredTransactionsQueue = System.Collections.Queue.Synchronized(m_RecoveredTransactions);
				foreach (NimbleBridge_MTXTransaction t in recoveredTransactions)
					threadSafeRecoveredTransactionsQueue.Enqueue(t);

				ProcessRecoveredTransactionsQueue();
			}
		}

		/// <summary>
		/// Starts one transaction per call; OnInAppPurchaseComplete starts the next one, so the
		/// queue drains in order. A SKU with no product is still resumed with no product set, and
		/// IapPurchaseFinished then skips the stats and shows quantity 0.
		/// </summary>
		private void ProcessRecoveredTransactionsQueue()
		{
			if (m_RecoveredTransactions == null || m_RecoveredTransactions.Count < 1)
				return;

			if (IsPurchasing())
			{
				Log.Info("ProcessRecoveredTransactionsQueue", "Trying to process a recovered transaction while a transaction is already in progress.");
				return;
			}

			System.Collections.Queue threadSafeRecoveredTransactionsQueue = System.Collections.Queue.Synchronized(m_RecoveredTransactions);
			NimbleBridge_MTXTransaction transaction = (NimbleBridge_MTXTransaction)threadSafeRecoveredTransactionsQueue.Dequeue();

			string transactionId = transaction.GetTransactionId();
			Log.Info("ProcessRecoveredTransactionsQueue", "process transactionId: {0}", transactionId);

			m_CurrentPurchase = new InAppPurchase();
			InAppPurchaseProduct product = GetIAPProduct(transaction.GetItemSku());

			if (product == null)
			{
				Log.Error("ProcessRecoveredTransactionsQueue", "Failed to find a product for SKU {0}, Resuming Transaction Anyway", transaction.GetItemSku());
			}
			else
			{
				m_CurrentPurchase.SetProduct(product);
			}

			// There is no keep-alive increment here; the clamp in IapPurchaseFinished keeps the
			// counter at zero. False is passed on failure so a pending-transactions error does not
			// queue recovery again from inside recovery.
			bool purchaseItemStarted = m_CurrentPurchase.ResumePurchase(OnInAppPurchaseComplete, transactionId);
			if (!purchaseItemStarted)
			{
				OnInAppPurchaseComplete(m_CurrentPurchase, false);
			}
		}

		/// <summary>
		/// For a finished refresh it logs every userData entry, plus the nested entries under
		/// "error", and treats a "result" string of "1" as success. Recovered transactions queue
		/// and trigger recovery. The restore-finished notification is subscribed to but only
		/// logged.
		/// </summary>
		private void OnMTXNotification(string name, Dictionary<string, object> userData)
		{
			Log.Info("OnMTXNotification", "notification: {0}", name);

			if (name == "nimble.notification.mtx.refreshcatalogfinished")
			{
				if (userData != null) 
				{
					foreach (KeyValuePair<string, object> pair in userData)
					{
						Log.Info("OnMTXNotification",  "{0}={1}", pair.Key, pair.Value.ToString());
						if (pair.Key == "error")
						{
							Dictionary<string, object> dict = pair.Value as Dictionary<string, object>;
							if (dict != null)
							{
								foreach (KeyValuePair<string, object> pair2 in dict)
								{
									Log.Error("OnMTXNotification", "Refresh catalog error: {0}={1}", pair2.Key, pair2.Value.ToString());
								}
							}
						}
					}

					bool success = (string)userData["result"] == "1";
					Log.Info("OnMTXNotification", "Refresh successful: {0}", success);

					if (success)
					{
						Log.Info("OnMTXNotification", "Nimble catalog refresh succeeded.");
						UpdateItems(true);
					}
					else
					{
						Log.Error("OnMTXNotification", "Nimble catalog refresh failed.");
						HandleRetrieveProductData(false);
					}
				}
			}
			else if (name == "nimble.notification.mtx.transactionsrecovered")
			{
				m_RecoverQueued = true;
				TriggerTransactionRecovery();
			}
		}

		#region - Bundled Gift -
		/// <summary>
		/// Rebuilds the queue from nested tables: bundles, then gifts with G (type), Q (quantity)
		/// and SID (source). Q is used only when it is a Double, otherwise Quantity stays at its
		/// default. Hashtable enumeration does not follow the "0", "1" key order, so bundles may
		/// load in a different order than they were saved.
		/// </summary>
		public void LoadBundledGifts()
		{
			m_pBundledGiftQueue.Clear();

			ICurrentUser pCurrentUser = zCurrentUser.instance;

			Hashtable pBundledGifts = pCurrentUser.getHashTable(kBundledGiftsKey, kBundledGiftDataStore);
			if (pBundledGifts != null)
			{
				foreach (DictionaryEntry kGiftBundleEntry in pBundledGifts)
				{
					Hashtable pGiftBundle = kGiftBundleEntry.Value as Hashtable;
					if (pGiftBundle != null)
					{
						List<BundledGift> kBundledGiftCollection = new List<BundledGift>();
						foreach (DictionaryEntry kGiftEntry in pGiftBundle)
						{
							Hashtable pGift = kGiftEntry.Value as Hashtable;
							if (pGift != null)
							{
								BundledGift pBundledGift = new BundledGift();

								// Gift Type
								string sGiftType = pGift["G"] as string;
								pBundledGift.GiftType = zFriendFlixUser.instance.getGiftType(sGiftType);

								// Quantity
								System.Object pQuantity = pGift["Q"];
								if (pQuantity is Double)
									pBundledGift.Quantity = Convert.ToInt32(pQuantity);

								pBundledGift.SourceID = pGift["SID"] as string;

								kBundledGiftCollection.Add(pBundledGift);
							}
						}

						QueueBundledGift(kBundledGiftCollection, true);
					}
				}
			}
		}

		/// <summary>
		/// Writes the whole queue each time as tables keyed by index strings; for example, two
		/// one-gift bundles become {"0":{"0":{G,Q,SID}},"1":{"0":{G,Q,SID}}}. The table is set in
		/// the local store and then saved to local and server.
		/// </summary>
		private void SaveBundledGifts()
		{
			Hashtable pBundledGifts = new Hashtable();
			for (int i = 0; i < m_pBundledGiftQueue.Count; ++i)
			{
				List<BundledGift> pGiftBundle = m_pBundledGiftQueue[i];

				Hashtable pBundledGiftTable = new Hashtable();
				for (int j = 0; j < pGiftBundle.Count; ++j)
				{
					BundledGift pGift = pGiftBundle[j];

					Hashtable pBundledGiftData = new Hashtable();
					pBundledGiftData.Add("G", pGift.GiftType.ToString());
					pBundledGiftData.Add("Q", pGift.Quantity);
					pBundledGiftData.Add("SID", pGift.SourceID);

					pBundledGiftTable.Add(j.ToString(), pBundledGiftData);
				}

				pBundledGifts.Add(i.ToString(), pBundledGiftTable);
			}

			zCurrentUser.instance.setHashTable(kBundledGiftsKey, pBundledGifts, kBundledGiftDataStore);
			zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Save Bundled Gifts");
		}
		#endregion

		private bool PlatformHasIAP()
		{
			return true;
		}

		/// <summary>
		/// Registers the IAP debug entries, loads bundled gifts, then announces that IAP is ready.
		/// </summary>
		private void LocalLoad()
		{
			DebugMenu.AddBool("IAP/BypassIAP", false);
			DebugMenu.AddBool("IAP/Always fail", false);
			DebugMenu.AddBool("IAP/Block Refresh", false);

			DebugMenu.AddAction("IAP/Clear all coins", WalletUtilities.DebugClearCurrency);
			DebugMenu.AddAction("IAP/Set coins", WalletUtilities.DebugAwardCurrency);
			DebugMenu.AddAction("IAP/Log spender status", WalletUtilities.LogSpenderStatus);


			LoadBundledGifts();
			ZEventSystem.Raise(new IAPInitializedEvent());
		}

		private void InstallNimbleListener( SubsystemContainer container )
		{
			// Three notifications are subscribed; all go to OnMTXNotification, which acts on two
			// of them.
			m_listener = container.Get<INimble>().MakeListener();
			m_listener.Notified += OnMTXNotification;
			m_listener.ListenFor("nimble.notification.mtx.refreshcatalogfinished");
			m_listener.ListenFor("nimble.notification.mtx.restorepurchasedtransactionsfinished");
			m_listener.ListenFor("nimble.notification.mtx.transactionsrecovered");
		}

		private void InstallEventListeners()
		{
			m_EventBank = new ZEventBank(
				ZEventBank.Listener<CatalogDownloadedEvent>(OnCatalogDownloaded),
				ZEventBank.Listener<SwrveResourcesUpdatedEvent>(OnSwrveResourcesUpdatedEvent),
				ZEventBank.Listener<GameStateEvent>(OnGameStateEvent));
		}

		/// <summary>
		/// Catalog retrieval states; RetrieveProductInformationFail leads to a retry, and
		/// RetrieveProductInformationSuccess ends the retrieval loop.
		/// </summary>
		private enum State
		{
			Idle,
			RetrievingProductInformation,
			RetrieveProductInformationSuccess,
			RetrieveProductInformationFail
		};
	}

	/// <summary>
	/// Store data for one SKU, filled and updated by UpdateItems.
	/// </summary>
	public class NimbleCatalogItem
	{
		public string Description { get; set; }
		public string LocalPrice { get; set; }
		public int Type { get; set; }

		public NimbleCatalogItem()
		{
		}
	}

}

/*
 * Tells in one line what a bundled gift is: a gift type and count, plus the identifier of the
 * product that granted it.
 */
using System;
using com.ea.iap;
using leash.core.config.model;
using leash.core.iap;
using leash.core.iap.nimble;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.threading;
using leash.core.user;
using leash.core.wallet.mtx;
using leash.core.wallet.mtx.models;
using leash.game.usermanager;
using RSG;
using UnityEngine;

namespace leash.core.iap
{
	public class InAppPurchase
	{
		/// <summary>
		/// Set by StartPurchase or ResumePurchase and invoked on the main thread with (this, false)
		/// each time CompletePurchase runs; when null, completion happens silently.
		/// </summary>
		private InAppPurchaseComplete m_CompleteCallback;

		private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "InAppPurchase");

		/// <summary>
		/// Null until SetProduct is called; StartPurchase dereferences Product.Identifier, so
		/// starting before SetProduct throws.
		/// </summary>
		public InAppPurchaseProduct Product { get; private set; }

		/// <summary>
		/// Stays null until an outcome is recorded; FinalizeCallback and HandleFinalizeFailure only
		/// fill it while it is still null, so a failure recorded earlier in the chain survives a
		/// later clean finalize.
		/// </summary>
		public InAppPurchaseResult Result { get; private set; }

		private static LogEmitter Log
		{
			get
			{
				return s_LogEmitter;
			}
		}

		public InAppPurchase()
		{
			this.Product = null;
			this.Result = null;
		}

		public void SetProduct(InAppPurchaseProduct product)
		{
			this.Product = product;
		}

		/// <summary>
		/// Returns a ready-made result that needs no store call, or null when nothing stops a real
		/// purchase.
		/// </summary>
		public static InAppPurchaseResult GetEarlyInAppPuchaseResult(InAppPurchaseProduct product, bool synergyDisabled)
		{
			// The checks run in a fixed order, so the debug fail switch beats the offline check,
			// and being offline or having synergyDisabled set still fails even when the bypass
			// switch is on.
			bool @bool = DebugMenu.GetBool("IAP/Always fail", false);
			if (@bool)
			{
				return InAppPurchaseResult.MakeFail(product, PurchaseFailReason.Canceled, "[Client] debug menu killswitch enabled");
			}
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				return InAppPurchaseResult.MakeFail(product, PurchaseFailReason.Offline, "[Client] Client is offline");
			}
			if (synergyDisabled)
			{
				return InAppPurchaseResult.MakeFail(product, PurchaseFailReason.Canceled, "[Client] synergy is disabled");
			}
			bool @bool2 = DebugMenu.GetBool("IAP/BypassIAP", false);
			if (@bool2)
			{
				// A bypassed purchase reports success with 0 cents without calling INimble.
				return InAppPurchaseResult.MakeSuccess(product, 0);
			}
			return null;
		}

		/// <summary>
		/// Returns true once INimble accepts the request, and the outcome arrives later through
		/// m_CompleteCallback. On false the callback is not invoked, and Result already holds the
		/// failure from HandlePurchaseFailure.
		/// </summary>
		public bool StartPurchase(InAppPurchaseComplete callback)
		{
			this.m_CompleteCallback = callback;
			NimbleBridge_Error nimbleBridge_Error = SubsystemContainerSingleton<GameSystems>.Get<INimble>().PurchaseItem(this.Product.Identifier, new NimbleTransactionCallback(this.UnverifiedReceiptReceived), new NimbleTransactionCallback(this.PurchaseComplete));
			if (NimbleBridge_ErrorUtils.IsNull(nimbleBridge_Error))
			{
				InAppPurchase.Log.Info("StartPurchase", "Purchase Started without error.");
				return true;
			}
			this.HandlePurchaseFailure(nimbleBridge_Error);
			return false;
		}

		/// <summary>
		/// Passes the callbacks for all four steps, unlike StartPurchase, which passes only the
		/// receipt and purchase ones. On a synchronous error the callback is not invoked, and
		/// Result holds the failure from HandleResumeFailure.
		/// </summary>
		public bool ResumePurchase(InAppPurchaseComplete callback, string transactionId)
		{
			this.m_CompleteCallback = callback;
			NimbleBridge_Error nimbleBridge_Error = SubsystemContainerSingleton<GameSystems>.Get<INimble>().ResumeTransaction(transactionId, new NimbleTransactionCallback(this.UnverifiedReceiptReceived), new NimbleTransactionCallback(this.PurchaseComplete), new NimbleTransactionCallback(this.ItemGrantedCallback), new NimbleTransactionCallback(this.FinalizeCallback));
			if (NimbleBridge_ErrorUtils.IsNull(nimbleBridge_Error))
			{
				InAppPurchase.Log.Info("ResumePuchase", "Purchase Started without error.");
				return true;
			}
			this.HandleResumeFailure(nimbleBridge_Error, transactionId);
			return false;
		}

		/// <summary>
		/// Only logs; the chain continues from PurchaseComplete.
		/// </summary>
		private void UnverifiedReceiptReceived(INimbleTransaction transaction)
		{
			InAppPurchase.Log.Info("UnverifiedReceiptReceived", "Unverified Receipt Received for transaction: {0}", new object[]
			{
				transaction.GetTransactionId()
			});
		}

		/// <summary>
		/// A null transaction error moves on to receipt verification, and any error goes to
		/// HandlePurchaseCompleteFailure, which can still grant the item.
		/// </summary>
		private void PurchaseComplete(INimbleTransaction transaction)
		{
			InAppPurchase.Log.Info("PurchaseComplete", "Purchase Complete Nimble Callback");
			if (NimbleBridge_ErrorUtils.IsNull(transaction.GetError()))
			{
				this.VerifyReceipt(transaction);
			}
			else
			{
				this.HandlePurchaseCompleteFailure(transaction);
			}
		}

		/// <summary>
		/// Shared failure exit for the asynchronous steps. It records the failed Result and then
		/// still finalizes the transaction, so FinalizeCallback runs, keeps this Result because it
		/// is non-null, and delivers it through CompletePurchase.
		/// </summary>
		private void OnPurchaseFail(INimbleTransaction transaction, PurchaseFailReason reason, string errorMessage)
		{
			InAppPurchase.Log.Info("OnPurchaseFail", "Purchase failed for transaction: {0}, Reason {1}", new object[]
			{
				transaction.GetTransactionId(),
				reason.ToString()
			});
			this.Result = InAppPurchaseResult.MakeFail(this.Product, reason, errorMessage);
			SubsystemContainerSingleton<GameSystems>.Get<INimble>().FinalizeTransaction(transaction.GetTransactionId(), new NimbleTransactionCallback(this.FinalizeCallback));
		}

		/// <summary>
		/// Builds the receipt from the transaction and Product; a null receipt ends as an Unknown
		/// failure through HandleNullReceiptFailure, which finalizes.
		/// </summary>
		private void VerifyReceipt(INimbleTransaction transaction)
		{
			INimble nimble = SubsystemContainerSingleton<GameSystems>.Get<INimble>();
			IMtxReceipt receipt = nimble.GetReceipt(transaction, this.Product);
			if (receipt != null)
			{
				// The closure captures the transaction so the verification result can be paired
				// with it when it comes back.
				Action<MtxVerificationResult> onCompleteClosure = delegate(MtxVerificationResult verificationResult)
				{
					this.OnReceiptVerificationComplete(transaction, verificationResult);
				};
				// The user-data writes and the verification call run on the main thread.
				// HasEarnedCoins is set and the transaction price is added to totalSpent before
				// the verification outcome is known.
				SubsystemContainerSingleton<GameSystems>.Get<ISamiteSubsystem>().DispatchToMainThread(delegate
				{
					ICurrentUser currentUser = SubsystemContainerSingleton<GameSystems>.Get<IUserManager>().currentUser;
					currentUser.setBool("HasEarnedCoins", true, UserDataStore.Local);
					nimble.VerifyReceipt(receipt, onCompleteClosure);
					currentUser.totalSpent += transaction.GetPriceDecimal();
				});
				InAppPurchase.Log.Info("PurchaseComplete", "Beginning receipt verification");
			}
			else
			{
				this.HandleNullReceiptFailure(transaction);
			}
		}

		/// <summary>
		/// Success leads straight to the grant; any error goes to OnReceiptVerificationFail, which
		/// decides between granting and failing.
		/// </summary>
		private void OnReceiptVerificationComplete(INimbleTransaction transaction, MtxVerificationResult verificationResult)
		{
			if (verificationResult.Success)
			{
				InAppPurchase.Log.Info("OnReceiptVerificationComplete", "Receipt verification successful, granting currency");
				this.DispatchGrantTransaction(transaction);
			}
			else
			{
				InAppPurchase.Log.Info("OnReceiptVerificationComplete", "Receipt verification failed: Error {0}", new object[]
				{
					verificationResult.Error.ToString()
				});
				this.OnReceiptVerificationFail(transaction, verificationResult);
			}
		}

		private void OnReceiptVerificationFail(INimbleTransaction transaction, MtxVerificationResult verificationResult)
		{
			MtxVerificationResult.VerificationError error = verificationResult.Error;
			// A DuplicateReceipt error is treated like success and goes on to the grant. Every
			// other error fails the purchase with reason Unknown and finalizes.
			if (error == MtxVerificationResult.VerificationError.DuplicateReceipt)
			{
				InAppPurchase.Log.Info("OnReceiptVerificationFail", "Duplicate receipt error: granting currency");
				this.DispatchGrantTransaction(transaction);
			}
			else
			{
				string text = string.Format("Receipt Verification Failed for transaction: {0}, Reason: {1}", transaction.GetTransactionId(), verificationResult.Error.ToString());
				InAppPurchase.Log.Info("OnReceiptVerificationFail", text);
				this.OnPurchaseFail(transaction, PurchaseFailReason.Unknown, text);
			}
		}

		/// <summary>
		/// Runs GrantTransaction on the main thread through ISamiteSubsystem, whichever thread
		/// delivered the verification result or the purchase callback.
		/// </summary>
		private void DispatchGrantTransaction(INimbleTransaction transaction)
		{
			SubsystemContainerSingleton<GameSystems>.Get<ISamiteSubsystem>().DispatchToMainThread(delegate
			{
				this.GrantTransaction(transaction);
			});
		}

		/// <summary>
		/// Reports the grant to INimble with the item type from CheckForConsumableType.
		/// ItemGrantedCallback continues the chain, while a synchronous error goes to
		/// HandleGrantTransactionFailure, which fails and finalizes.
		/// </summary>
		private void GrantTransaction(INimbleTransaction transaction)
		{
			InAppPurchase.Log.Info("GrantTransaction", "Grant Transaction Started");
			NimbleBridge_MTXCatalogItem.Type type = this.CheckForConsumableType(transaction);
			NimbleBridge_Error nimbleBridge_Error = SubsystemContainerSingleton<GameSystems>.Get<INimble>().ItemGranted(transaction.GetTransactionId(), type, new NimbleTransactionCallback(this.ItemGrantedCallback));
			if (NimbleBridge_ErrorUtils.IsNull(nimbleBridge_Error))
			{
				InAppPurchase.Log.Info("GrantTransaction", "Item Granted without Error");
			}
			else
			{
				this.HandleGrantTransactionFailure(transaction, nimbleBridge_Error);
			}
		}

		/// <summary>
		/// Returns the type from the product config (Product.Consumable); the catalog type is only
		/// compared against it. For example, Consumable false with no catalog entry for the sku
		/// returns NON_CONSUMABLE, compares it with an assumed CONSUMABLE, and logs the mismatch
		/// warning.
		/// </summary>
		private NimbleBridge_MTXCatalogItem.Type CheckForConsumableType(INimbleTransaction transaction)
		{
			string itemSku = transaction.GetItemSku();
			NimbleBridge_MTXCatalogItem.Type type = ((!this.Product.Consumable) ? NimbleBridge_MTXCatalogItem.Type.NON_CONSUMABLE : NimbleBridge_MTXCatalogItem.Type.CONSUMABLE);
			InAppPurchase.Log.Info("CheckForConsumableType", "AppConfig MTX Type: {0}", new object[]
			{
				type
			});
			// The catalog type defaults to CONSUMABLE when TryGetNimbleCatalogItem finds nothing
			// for the sku.
			NimbleBridge_MTXCatalogItem.Type type2 = NimbleBridge_MTXCatalogItem.Type.CONSUMABLE;
			NimbleCatalogItem nimbleCatalogItem = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().TryGetNimbleCatalogItem(itemSku);
			if (nimbleCatalogItem != null)
			{
				type2 = (NimbleBridge_MTXCatalogItem.Type)nimbleCatalogItem.Type;
			}
			InAppPurchase.Log.Info("CheckForConsumableType", "Nimble MTX Type {0}", new object[]
			{
				type2
			});
			if (type2 != type)
			{
				InAppPurchase.Log.Warning("CheckForConsumableType", "Nimble/First Party and AppConfig do not agree on sku {0} being consumable.  This will result in purchase erors down the road.  This needs to be fixed externally", new object[]
				{
					itemSku
				});
			}
			return type;
		}

		/// <summary>
		/// A clean grant moves on to FinalizeTransaction. An error fails through
		/// HandleItemGrantedFailure, which also finalizes.
		/// </summary>
		private void ItemGrantedCallback(INimbleTransaction transaction)
		{
			InAppPurchase.Log.Info("ItemGrantedCallback", "Item Granted Nimble Callback");
			if (NimbleBridge_ErrorUtils.IsNull(transaction.GetError()))
			{
				InAppPurchase.Log.Info("ItemGrantedCallback", "Item Granted");
				NimbleBridge_Error nimbleBridge_Error = SubsystemContainerSingleton<GameSystems>.Get<INimble>().FinalizeTransaction(transaction.GetTransactionId(), new NimbleTransactionCallback(this.FinalizeCallback));
				if (NimbleBridge_ErrorUtils.IsNull(nimbleBridge_Error))
				{
					InAppPurchase.Log.Info("ItemGrantedCallback", "Transaction finalized without error.");
				}
				else
				{
					this.HandleFinzalizeTransactionFailure(transaction, nimbleBridge_Error);
				}
			}
			else
			{
				this.HandleItemGrantedFailure(transaction);
			}
		}

		/// <summary>
		/// Last step of the chain. A clean finalize turns a still-null Result into success with 0
		/// cents, an error records a failure only if none exists yet, and CompletePurchase runs in
		/// both cases.
		/// </summary>
		private void FinalizeCallback(INimbleTransaction transaction)
		{
			InAppPurchase.Log.Info("FinalizeCallback", "Nimble Finalize Callback");
			if (NimbleBridge_ErrorUtils.IsNull(transaction.GetError()))
			{
				InAppPurchase.Log.Info("FinalizeCallback", "Transaction {0} Finalized", new object[]
				{
					transaction.GetTransactionId()
				});
				if (this.Result == null)
				{
					this.Result = InAppPurchaseResult.MakeSuccess(this.Product, 0);
				}
			}
			else
			{
				this.HandleFinalizeFailure(transaction);
			}
			this.CompletePurchase();
		}

		/// <summary>
		/// Hands the purchase to m_CompleteCallback on the main thread, with false as the second
		/// argument.
		/// </summary>
		private void CompletePurchase()
		{
			SubsystemContainerSingleton<GameSystems>.Get<ISamiteSubsystem>().DispatchToMainThread(delegate
			{
				if (this.m_CompleteCallback != null)
				{
					this.m_CompleteCallback(this, false);
				}
			});
		}

		/// <summary>
		/// Maps bridge error codes onto PurchaseFailReason, and several codes share a reason. For
		/// example, MTX_USER_CANCELED and STORE_PURCHASE_CANCELLED both give Canceled, and any code
		/// not listed gives Unknown.
		/// </summary>
		private PurchaseFailReason GetPurchaseFailReason(NimbleBridge_Error.Code errorCode)
		{
			PurchaseFailReason result = PurchaseFailReason.Unknown;
			switch (errorCode)
			{
			case NimbleBridge_Error.Code.MTX_ALREADY_OWNED_ERROR:
				result = PurchaseFailReason.ItemAlreadyOwned;
				break;
			case NimbleBridge_Error.Code.MTX_ITEM_NOT_OWNED_ERROR:
				result = PurchaseFailReason.ItemNotOwned;
				break;
			case NimbleBridge_Error.Code.MTX_USER_CANCELED:
			case NimbleBridge_Error.Code.STORE_PURCHASE_CANCELLED:
				result = PurchaseFailReason.Canceled;
				break;
			case NimbleBridge_Error.Code.MTX_PURCHASE_VERIFICATION_FAILED:
			case NimbleBridge_Error.Code.STORE_MTX_VERIFY_FAILED:
				result = PurchaseFailReason.VerificationError;
				break;
			case NimbleBridge_Error.Code.MTX_NONCRITICAL_INTERRUPTION:
				result = PurchaseFailReason.NonCriticalInterruption;
				break;
			case NimbleBridge_Error.Code.MTX_UNKNOWN_ERROR:
				result = PurchaseFailReason.Unknown;
				break;
			case NimbleBridge_Error.Code.MTX_PENDING_TRANSACTIONS:
				result = PurchaseFailReason.PendingTransactions;
				break;
			case NimbleBridge_Error.Code.MTX_UNRESUMABLE_ERROR:
				result = PurchaseFailReason.NotResumable;
				break;
			case NimbleBridge_Error.Code.MTX_UNRECOGNIZED_TRANSACTION:
				result = PurchaseFailReason.UnrecognizedTransaction;
				break;
			// Store errors and an unavailable store service get no more specific reason than
			// Unknown.
			case NimbleBridge_Error.Code.STORE_ERROR:
			case NimbleBridge_Error.Code.STORE_MTX_SERVICE_UNAVAILABLE:
				result = PurchaseFailReason.Unknown;
				break;
			case NimbleBridge_Error.Code.STORE_PURCHASE_DEFERRED:
				result = PurchaseFailReason.TransactionDeferred;
				break;
			case NimbleBridge_Error.Code.STORE_PURCHASE_SUPERSEDED:
				result = PurchaseFailReason.SupersededTransaction;
				break;
			default:
				result = PurchaseFailReason.Unknown;
				break;
			}
			return result;
		}

		/// <summary>
		/// Logs only the nested cause; callers log the outer error themselves. An error, or cause,
		/// that is null or null by NimbleBridge_ErrorUtils is skipped.
		/// </summary>
		private void LogErrorCause(NimbleBridge_Error error)
		{
			if (error == null || NimbleBridge_ErrorUtils.IsNull(error))
			{
				return;
			}
			NimbleBridge_Error cause = error.GetCause();
			if (cause != null && !NimbleBridge_ErrorUtils.IsNull(cause))
			{
				InAppPurchase.Log.Info("LogErrorCause", "Purchase Failure: Cause: {0}, Reason: {1}", new object[]
				{
					cause.GetCode(),
					cause.GetReason()
				});
			}
		}

		/// <summary>
		/// Handles a synchronous StartPurchase failure. PendingTransactions gets its own message
		/// text, and the failed Result is recorded without finalizing or completing.
		/// </summary>
		private void HandlePurchaseFailure(NimbleBridge_Error error)
		{
			PurchaseFailReason purchaseFailReason = this.GetPurchaseFailReason(error.GetCode());
			string empty = string.Empty;
			if (purchaseFailReason == PurchaseFailReason.PendingTransactions)
			{
				empty = string.Format("Transaction(s) already in progress.  Code: {0}, Reason: {1}", error.GetCode().ToString(), error.GetReason());
			}
			else
			{
				empty = string.Format("Transaction Failed.  Code: {0}, Reason: {1}", error.GetCode().ToString(), error.GetReason());
			}
			InAppPurchase.Log.Info("HandlePurchaseFailure", empty);
			this.LogErrorCause(error);
			this.Result = InAppPurchaseResult.MakeFail(this.Product, purchaseFailReason, empty);
		}

		/// <summary>
		/// Same as HandlePurchaseFailure but for ResumePurchase: the message includes the
		/// transaction id, and NotResumable gets its own text.
		/// </summary>
		private void HandleResumeFailure(NimbleBridge_Error error, string transactionId)
		{
			PurchaseFailReason purchaseFailReason = this.GetPurchaseFailReason(error.GetCode());
			string empty = string.Empty;
			switch (purchaseFailReason)
			{
			case PurchaseFailReason.PendingTransactions:
				empty = string.Format("Transaction(s) already in progress.  Code: {0}, Reason: {1}", error.GetCode().ToString(), error.GetReason());
				break;
			case PurchaseFailReason.NotResumable:
				empty = string.Format("Transaction {0} Not Resumable.  Code: {1}, Reason: {2}", transactionId, error.GetCode().ToString(), error.GetReason());
				break;
			default:
				empty = string.Format("Transaction {0} Failed to Resume.  Code: {1}, Reason: {2}", transactionId, error.GetCode().ToString(), error.GetReason());
				break;
			}
			InAppPurchase.Log.Info("HandleResumeFailure", empty);
			this.LogErrorCause(error);
			this.Result = InAppPurchaseResult.MakeFail(this.Product, purchaseFailReason, empty);
		}

		private void HandleNullReceiptFailure(INimbleTransaction transaction)
		{
			string text = string.Format("IMtxReceipt is null. Transaction: {0}", transaction.GetTransactionId());
			InAppPurchase.Log.Info("HandleNullReceiptFailure", text);
			this.OnPurchaseFail(transaction, PurchaseFailReason.Unknown, text);
		}

		/// <summary>
		/// Handles an error from the purchase callback. A code that maps to VerificationError is
		/// logged as a warning and the item is still granted; any other code fails with its mapped
		/// reason and finalizes.
		/// </summary>
		private void HandlePurchaseCompleteFailure(INimbleTransaction transaction)
		{
			NimbleBridge_Error error = transaction.GetError();
			NimbleBridge_Error.Code code = error.GetCode();
			string reason = error.GetReason();
			PurchaseFailReason purchaseFailReason = this.GetPurchaseFailReason(code);
			PurchaseFailReason purchaseFailReason2 = purchaseFailReason;
			if (purchaseFailReason2 == PurchaseFailReason.VerificationError)
			{
				InAppPurchase.Log.Warning("HandlePurchaseCompleteFailure", "Error during Synergy receipt verification : {0}.  Granting item anyway", new object[]
				{
					transaction.GetTransactionId()
				});
				this.LogErrorCause(error);
				this.DispatchGrantTransaction(transaction);
			}
			else
			{
				string text = string.Format("Nimble Purchase error.  Code: {0}  Reason: {1}", code, reason);
				InAppPurchase.Log.Info("HandlePurchaseCompleteFailure", text);
				this.LogErrorCause(error);
				this.OnPurchaseFail(transaction, purchaseFailReason, text);
			}
		}

		private void HandleGrantTransactionFailure(INimbleTransaction transaction, NimbleBridge_Error error)
		{
			PurchaseFailReason purchaseFailReason = this.GetPurchaseFailReason(error.GetCode());
			string text = string.Format("Transaction {0} Item Grant Failed. Code: {1}, Reason: {2}", transaction.GetTransactionId(), error.GetCode().ToString(), error.GetReason());
			this.LogErrorCause(error);
			InAppPurchase.Log.Info("HandleGrantTransactionFailure", text);
			this.OnPurchaseFail(transaction, purchaseFailReason, text);
		}

		private void HandleItemGrantedFailure(INimbleTransaction transaction)
		{
			NimbleBridge_Error error = transaction.GetError();
			PurchaseFailReason purchaseFailReason = this.GetPurchaseFailReason(error.GetCode());
			string text = string.Format("Item Grant Failed. Transaction: {0} Code: {1} Reason: {2}", transaction.GetTransactionId(), error.GetCode().ToString(), error.GetReason());
			this.LogErrorCause(error);
			InAppPurchase.Log.Info("HandleItemGrantedFailure", text);
			this.OnPurchaseFail(transaction, purchaseFailReason, text);
		}

		/// <summary>
		/// Overwrites Result even if it was already set, and calls CompletePurchase itself instead
		/// of waiting for FinalizeCallback.
		/// </summary>
		private void HandleFinzalizeTransactionFailure(INimbleTransaction transaction, NimbleBridge_Error error)
		{
			PurchaseFailReason purchaseFailReason = this.GetPurchaseFailReason(error.GetCode());
			string text = string.Format("Finalize Transaction Failed, Transaction: {0} Code: {1} Reason: {2}", transaction.GetTransactionId(), error.GetCode().ToString(), error.GetReason());
			this.LogErrorCause(error);
			InAppPurchase.Log.Info("HandleFinzalizeTransactionFailure", text);
			this.Result = InAppPurchaseResult.MakeFail(this.Product, purchaseFailReason, text);
			this.CompletePurchase();
		}

		/// <summary>
		/// Keeps an earlier recorded Result, so a failure from OnPurchaseFail is what the callback
		/// sees instead of this finalize error.
		/// </summary>
		private void HandleFinalizeFailure(INimbleTransaction transaction)
		{
			if (this.Result == null)
			{
				NimbleBridge_Error error = transaction.GetError();
				PurchaseFailReason purchaseFailReason = this.GetPurchaseFailReason(error.GetCode());
				string text = string.Format("Finalize Failed Transaction: {0} Code: {1} Reason: {2}", transaction.GetTransactionId(), error.GetCode().ToString(), error.GetReason());
				this.LogErrorCause(error);
				InAppPurchase.Log.Info("HandleFinalizeFailure", text);
				this.Result = InAppPurchaseResult.MakeFail(this.Product, purchaseFailReason, text);
			}
		}
	}
}

/*
 * Implements INimble as a subsystem by forwarding to the bridge MTX component and the receipt
 * helpers. It declares no dependencies (GetDependencies returns null), reports Success at once
 * from Initialize, and does nothing on Shutdown. Every transaction call fetches the component
 * through NimbleBridge_MTX.GetComponent, converts each callback with AdaptCallback, and returns
 * the bridge error unchanged.
 */
using System;
using System.Collections;
using leash.core.iap.nimble;
using leash.core.subsystems;
using leash.core.wallet.mtx;
using leash.core.wallet.mtx.models;

namespace leash.core.iap
{
	internal class NimbleSubsystem : ISubsystem, INimble
	{
		public Type[] GetDependencies()
		{
			return null;
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
		}

		public INimbleListener MakeListener()
		{
			return new NimbleListener();
		}

		public NimbleBridge_Error PurchaseItem(string sku, NimbleTransactionCallback receiptCallback, NimbleTransactionCallback purchaseCallback)
		{
			return NimbleBridge_MTX.GetComponent().PurchaseItem(sku, AdaptCallback(receiptCallback), AdaptCallback(purchaseCallback));
		}

		public NimbleBridge_Error ResumeTransaction(string transactionId, NimbleTransactionCallback receiptCallback, NimbleTransactionCallback purchaseCallback, NimbleTransactionCallback itemGrantedCallback, NimbleTransactionCallback finalizeCallback)
		{
			return NimbleBridge_MTX.GetComponent().ResumeTransaction(transactionId, AdaptCallback(receiptCallback), AdaptCallback(purchaseCallback), AdaptCallback(itemGrantedCallback), AdaptCallback(finalizeCallback));
		}

		public NimbleBridge_Error ItemGranted(string transactionId, NimbleBridge_MTXCatalogItem.Type itemType, NimbleTransactionCallback callback)
		{
			return NimbleBridge_MTX.GetComponent().ItemGranted(transactionId, itemType, AdaptCallback(callback));
		}

		public NimbleBridge_Error FinalizeTransaction(string transactionId, NimbleTransactionCallback callback)
		{
			return NimbleBridge_MTX.GetComponent().FinalizeTransaction(transactionId, AdaptCallback(callback));
		}

		/// <summary>
		/// Wraps a game callback so that each raw bridge transaction arrives as a new
		/// NimbleTransaction. A null callback stays null instead of becoming a wrapper that would
		/// invoke null.
		/// </summary>
		private MTXTransactionCallback AdaptCallback(NimbleTransactionCallback cb)
		{
			if (cb == null)
				return null;

			return backingTx => cb(new NimbleTransaction(backingTx));
		}

		/// <summary>
		/// Receipt building and verification pass straight to NimbleMtxUtilities and
		/// MtxVerificationManager; InAppPurchase calls VerifyReceipt from the main thread.
		/// </summary>
		public IMtxReceipt GetReceipt(INimbleTransaction transaction, InAppPurchaseProduct iapProduct)
		{
			return NimbleMtxUtilities.GetReceipt(transaction, iapProduct);
		}

		public void VerifyReceipt(IMtxReceipt receipt,  Action<MtxVerificationResult> onComplete)
		{
			MtxVerificationManager.VerifyReceipt(receipt, onComplete);
		}
	}
}

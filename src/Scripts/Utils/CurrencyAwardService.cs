/*
 * Runs a server currency award as a coroutine, with a static status that lets only one award run
 * at a time. TryAddCoinsAsync marks the status InProgress and steps AwardCurrency, which shows a
 * busy dialog, starts WalletTransactionManager.GrantCurrencyAward and then waits. The completion
 * callback copies the server result into the caller's WalletTransactionResult and dispatches
 * FinishCurrencyAward to the main thread. That method fills the caller's result, hides the dialog,
 * applies the coins on success and sets the status back to Completed, which ends the wait.
 */
using System.Collections;
using leash.core.logging;
using leash.core.wallet.common;
using leash.core.wallet.common.models;

namespace leash.core.wallet.common
{
    public static class CurrencyAwardService
    {
        public enum TransactionStatus
        {
            InProgress,
            Completed
        }

        /// <summary>
        /// Starts as Completed so that the first award can run.
        /// </summary>
        static TransactionStatus s_TransactionStatus = TransactionStatus.Completed;
        public static TransactionStatus TxStatus
        {
            get { return s_TransactionStatus; }
        }

        static LogEmitter s_LogEmitter;
        static LogEmitter Log
        {
            get { return s_LogEmitter; }
        }

        static CurrencyAwardService()
        {
            s_LogEmitter = new LogEmitter(LogGroups.Game, "CurrencyAwardService");
        }

        public static IEnumerator TryAddCoinsAsync(WalletTransactionResult transactionResult, zFriendFlixUser.CAsyncOperationResult result, string item, int quantity, bool raiseEvent = true, float uiEventDelay = 0.0f)
        {
            Log.Info("tryAddCoinsAsync", "Attempting to award currency for item {0}", item);

            // A call made while another award is running only logs a warning and ends, leaving
            // transactionResult and result untouched.
            switch (s_TransactionStatus)
            {
                case TransactionStatus.InProgress:
                    Log.Warning("tryAddCoinsAsync", "Attempting to award currency but transaction is already in progress!");
                    break;

                case TransactionStatus.Completed:
                    s_TransactionStatus = TransactionStatus.InProgress;
                    IEnumerator awardRoutine = AwardCurrency(transactionResult, result, item, quantity, raiseEvent, uiEventDelay);
                    // Stepping the inner routine by hand and yielding null on each step keeps this
                    // caller waiting until AwardCurrency finishes.
                    while (awardRoutine.MoveNext())
                    {
                        yield return null;
                    }
                    break;
            }
        }

        static IEnumerator AwardCurrency(WalletTransactionResult transactionResult, zFriendFlixUser.CAsyncOperationResult result, string item, int quantity, bool raiseEvent, float uiEventDelay)
        {
            // enable busy
            ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));

			// create on complete handler
			System.Action<WalletTransactionResult> onCompleteClosure = (txResult) =>
			{
				// The caller's transactionResult is filled here, before the main-thread dispatch,
				// so it already holds the server values when FinishCurrencyAward runs.
				transactionResult.CopyValues(txResult);
				OnAwardCurrencyComplete(txResult, result, item, quantity, raiseEvent, uiEventDelay);
            };

			// execute tx
			WalletTransactionManager.GrantCurrencyAward(item, onCompleteClosure);

			// wait for the tx to complete
			while (s_TransactionStatus == TransactionStatus.InProgress)
            {
                yield return null;
            }
        }

        static void OnAwardCurrencyComplete(WalletTransactionResult transactionResult, zFriendFlixUser.CAsyncOperationResult result, string item, int quantity, bool raiseEvent, float uiEventDelay)
        {
            // send events on main thread
            Samite.DispatchToMainThread(() => 
            { 
				FinishCurrencyAward(transactionResult, result, item, quantity, raiseEvent, uiEventDelay);
            });
        }

        static void FinishCurrencyAward(WalletTransactionResult transactionResult, zFriendFlixUser.CAsyncOperationResult result, string item, int quantity, bool raiseEvent, float uiEventDelay)
        {
			int balanceChange = transactionResult.BalanceChange;
            int grindDelta = transactionResult.BalanceChange;

            // Success is copied for both outcomes, so the caller can tell a failed award from a
            // granted one.
            result.Success = transactionResult.Success;

            ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));

            if (transactionResult.Success)
            {
                Log.Info("FinishCurrencyAward", "Successfully awarded currency for item {0}", item);
                zFriendFlixUser.onCoinsAdded(item, quantity, balanceChange, grindDelta, raiseEvent, uiEventDelay);
            }
            else
            {
                Log.Warning("FinishCurrencyAward", "An error occurred while trying to award currency for item {0}: {1}", item, transactionResult.Error.ToString());
            }

            // The reset runs on both success and failure; it releases AwardCurrency's wait loop
            // and lets the next award start. If the completion callback never runs, the status
            // stays InProgress and later awards are refused.
            s_TransactionStatus = TransactionStatus.Completed;
        }
    }
}

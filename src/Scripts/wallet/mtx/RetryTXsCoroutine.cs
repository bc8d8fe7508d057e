/*
 * Drives retries of wallet transactions that LocalTXQueue holds after an undetermined failure. A
 * coroutine wakes every 10 seconds; when no retry is pending and a session exists, it peeks the
 * head of the queue and passes its JSON to the retry method for its stored type. RetryTXCB then
 * drops the item or puts it back and clears m_FailedTxJson, which lets the next retry begin. Start
 * and Stop run or halt a single coroutine instance.
 */
using System.Collections;
using leash.core.logging;
using leash.core.wallet;
using leash.core.wallet.common;
using leash.core.wallet.mtx;
using UnityEngine;

internal class RetryTXsCoroutine : zSingleton<RetryTXsCoroutine>
{
    /// <summary>
    /// Non-null while a retry is in flight. It gates the loop so only one retry is outstanding at a
    /// time.
    /// </summary>
    private string m_FailedTxJson;
    private LocalTXQueue.TxTypes m_FailedType = LocalTXQueue.TxTypes.AppleReceipt;

    private static LogEmitter s_LogEmitter = new LogEmitter( LogGroups.Service, "RetryTXsCoroutine" );
    private static LogEmitter Log
    {
        get { return s_LogEmitter; }
    }

    private IEnumerator crRetryFailedTX()
    {
        while (true)
        {
            if (m_FailedTxJson == null && Authentication.Session != null)
            {
                // Peeking leaves the item in the queue until RetryTXCB removes it.
                m_FailedTxJson = LocalTXQueue.PeekTX();
                if (m_FailedTxJson != null)
                {
                    m_FailedType = LocalTXQueue.GetNextTXType();

                    switch ( m_FailedType )
                    {
                        case LocalTXQueue.TxTypes.GrantAward:
                            WalletTransactionManager.RetryGrantCurrencyAward( m_FailedTxJson, RetryTXCB );
                            break;
                        case LocalTXQueue.TxTypes.PurchaseProduct:
                            WalletTransactionManager.RetryPurchaseProduct( m_FailedTxJson, RetryTXCB );
                            break;
                        case LocalTXQueue.TxTypes.AppleReceipt:
                            MtxVerificationManager.RetryVerifyAppleReceipt( m_FailedTxJson, RetryTXCB );
                            break;
                        case LocalTXQueue.TxTypes.GoogleReceipt:
                            MtxVerificationManager.RetryVerifyGoogleReceipt( m_FailedTxJson, RetryTXCB );
                            break;
                        default:
                            Log.Error( "crRetryFailedTX", "Invalid transaction type, cannot retry transaction" );
                            // An unknown type cannot be retried, so the item is dropped instead of
                            // blocking the head of the queue.
                            LocalTXQueue.DequeueTX();
                            break;
                    }
                }
            }

            // The loop keeps ticking while a retry is pending; the check above simply skips until
            // RetryTXCB clears the field.
            yield return new WaitForSeconds(10);
        }
    }

    private void RetryTXCB(bool serverResponse)
    {
        if (serverResponse)
        {
            Log.Info("RetryTXCB", "Retry succeeded for tx {0}", m_FailedTxJson);
            // The server has settled the transaction, so it is removed and the balance is fetched
            // again.
            LocalTXQueue.DequeueTX();
            WalletBalanceService.Instance.GetBalance();
        }
        else
        {
            Log.Info("RetryTXCB", "Retry failed, re-queuing tx {0}", m_FailedTxJson);
            LocalTXQueue.DequeueTX();
            // Removed and added again with its saved type, so a failing transaction keeps being
            // retried rather than lost.
            LocalTXQueue.EnqueueTX(m_FailedTxJson, m_FailedType);
        }

        m_FailedTxJson = null;
    }

    protected override void Awake ()
    {
        InitializeSingleton();
    }

    public override string GetName()
    {
        return "RetryTXsCoroutine";
    }

    private bool m_IsRunning;
    private IEnumerator m_RetryRoutine;

    public void Start()
    {
        // The guard prevents a second concurrent loop. The routine is kept so Stop halts that same
        // instance.
        if (!m_IsRunning)
        {
            m_RetryRoutine = crRetryFailedTX();
            StartCoroutine( m_RetryRoutine );
            m_IsRunning = true;
        }
    }

    public void Stop()
    {
        if (m_IsRunning)
        {
            StopCoroutine( m_RetryRoutine );
            m_IsRunning = false;
        }
    }
}

/*
 * Asks the server, up to three times and five seconds apart, whether a callback for the current
 * user has completed, then announces the outcome. The coroutine sends one GET request built by
 * TryBuildRequest and waits frame by frame for OnResponse to set the shared flags. It ends by
 * calling OnCompletion, which raises SupersonicCallbackCompleteEvent and requests a wallet balance
 * refresh. m_InProgress makes an overlapping run exit at once.
 */
using System.Collections;
using leash.core.logging;
using leash.core.network;
using UnityEngine;

namespace leash.core.wallet.supersonic
{
    public class SupersonicWalletService : Singleton<SupersonicWalletService>
    {
        private const string kEndpoint = "/rest/wallet/supersonic/isCallbackReady/{0}";

        private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "SupersonicWalletService");

        /// <summary>
        /// If every attempt fails, there are three sends, each followed by a 5-second wait,
        /// including the last. That adds about 15 seconds of waiting, plus response times, before
        /// false is reported.
        /// </summary>
        private const int kMaxAttempts = 3;
        private const int kIntervalSeconds = 5;

        private bool m_ResponseReceived;
        private bool m_InProgress;
        private bool m_CallbackSuccessful;

        public bool RequestInProgress { get { return m_InProgress; } }

        private static LogEmitter Log
        {
            get { return s_LogEmitter; }
        }

        public IEnumerator RequestSupersonicCallbackCompletionStatus()
        {
            if (!m_InProgress)
            {
                m_InProgress = true;
                // Reset for this run so a previous run's flags cannot end the waits early.
                m_ResponseReceived = false;
                m_CallbackSuccessful = false;
                HTTPRequest request;
                if (TryBuildRequest(out request))
                {
                    for (int attempts = 0; attempts < kMaxAttempts; attempts++)
                    {
                        request.Send();
                        // Checks once per frame until OnResponse sets the flag. Success reflects
                        // only the HTTP outcome; the body is never read.
                        while (!m_ResponseReceived)
                            yield return null;
                        if (m_CallbackSuccessful)
                        {
                            Log.Info("RequestSupersonicCallbackCompletionStatus", "Supersonic callback was completed on server.");
                            break;
                        }

                        Log.Info("RequestSupersonicCallbackCompletionStatus", "Supersonic callback not completed; retrying in {0} seconds.", kIntervalSeconds);
                        yield return new WaitForSeconds(kIntervalSeconds);
                        // Cleared before the next send so the wait above blocks for the new
                        // response.
                        m_ResponseReceived = false;
                    }
                    if (!m_CallbackSuccessful)
                        Log.Warning("RequestSupersonicCallbackCompletionStatus", "Could not determine status of callback on server.");
                    OnCompletion(m_CallbackSuccessful);
                }
                else
                {
                    Log.Warning("RequestSupersonicCallbackCompletionStatus", "Unable to build request");
                    OnCompletion(false);
                }
                m_InProgress = false;
            }
            else
            {
                Log.Info("RequestSupersonicCallbackCompletionStatus", "Operation is already in progress.");    
            }

            yield break;
        }

        private void OnResponse(HTTPResponse response)
        {
            // Both flags are set inside one dispatched action, with the success value written
            // before the response is marked as received.
            Samite.DispatchToMainThread(() =>
            {
                m_CallbackSuccessful = response.IsSuccess;
                m_ResponseReceived = true;
            });
        }

        private void OnCompletion(bool success)
        {
            Samite.DispatchToMainThread(() => 
                ZEventSystem.Raise(new SupersonicCallbackCompleteEvent(success)));
            // A balance refresh is requested on success and failure alike.
            WalletBalanceService.Instance.GetBalance();
        }

        private bool TryBuildRequest(out HTTPRequest request)
        {
            request = null;
            UserSession session = Authentication.Session;
            if (session == null)
            {
                Log.Error( ErrorType.Connectivity, "TryBuildRequest", "Session is null, unable to update client after callback." );
                return false;
            }

            string userId = session.UserID;
            string sessionId = session.SessionID;
            
            // For example, user ID "42" gives "/rest/wallet/supersonic/isCallbackReady/42".
            string endpoint = string.Format(kEndpoint, userId);
            request =
                new HTTPRequest( Singleton<GAEHelper>.Instance.CreateUri( endpoint ) ).
                WithGetMethod().
                WithUser( userId ).
                WithSessionKey( sessionId ).
                WithHeader( "X-AppEngine-Country", "US" ).
                WithTimeout( 60 ).
                WithCallback( OnResponse );
            return true;
        }
    }
}

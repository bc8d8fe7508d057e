/*
 * Sends purchase and currency-award transactions to the wallet server as protobuf POST requests
 * and reports the outcome through callbacks kept in static fields. PurchaseProduct and
 * GrantCurrencyAward record the transaction type. RunTransaction checks the session and
 * connectivity and builds a TransactionRequest, SendRequest remembers and sends it, and OnResponse
 * turns the reply into a WalletTransactionResult. The callback, item id, request and type each
 * live in a single static slot, so a second transaction started before the first reply overwrites
 * them. A failure without a readable server error is queued in LocalTXQueue; the Retry methods
 * resend queued JSON and report through a separate bool callback whether the entry is finished.
 */
using System;
using Serializer = com.ea.pets.model.Serializer;
using com.ea.pets.model.proto;
using leash.core.config;
using leash.core.logging;
using leash.core.network;
using leash.core.wallet.common.models;
using UnityEngine;
using ProtoBuf;

namespace leash.core.wallet.common
{
	public static class WalletTransactionManager 
    {
        const string kOperation = "WalletTransaction";

        const string kConsumableTransactionEndpoint = "/rest/wallet/transact/purchase";
		const string kAwardTransactionEndpoint = "/rest/wallet/transact/award";


        /// <summary>
        /// Set by RunTransaction and cleared by OnComplete after it is invoked, so a reply arriving
        /// with no transaction pending only logs an error.
        /// </summary>
        static Action<WalletTransactionResult> s_OnComplete;
        /// <summary>
        /// Set by each retry call and never cleared, so it always holds the most recent retry's
        /// callback.
        /// </summary>
        static Action<bool> s_RetryTXOnComplete;
        /// <summary>
        /// Copied into every result built in OnResponse and cleared together with s_OnComplete.
        /// </summary>
        static string s_ItemId;

        static LogEmitter s_LogEmitter;
        static LogEmitter Log
        {
            get { return s_LogEmitter; }
        }

		static Serializer s_Serializer;
        /// <summary>
        /// Only SendRequest sets this, just before sending, and OnResponse reads it to queue a
        /// failed request. Retries leave it unchanged.
        /// </summary>
        static TransactionRequest s_CurrentTX = null;
		/// <summary>
		/// Becomes the type prefix of the queued entry when OnResponse queues a failure, which is
		/// why each public entry point sets it before calling RunTransaction.
		/// </summary>
		static LocalTXQueue.TxTypes s_CurrentTXType = LocalTXQueue.TxTypes.PurchaseProduct;

        static WalletTransactionManager()
        {
            s_LogEmitter = new LogEmitter(LogGroups.Service, "WalletTransactionManager");
            s_Serializer = new Serializer();
        }

        /// <summary>
        /// The caller supplies the transaction id here, unlike GrantCurrencyAward, which makes a
        /// new one on each call.
        /// </summary>
        public static void PurchaseProduct(string itemId, string transactionId, Action<WalletTransactionResult> onComplete)
        {
			s_CurrentTXType = LocalTXQueue.TxTypes.PurchaseProduct;
			RunTransaction(itemId, transactionId, onComplete, kConsumableTransactionEndpoint);
        }

        /// <summary>
        /// Rebuilds the request from JSON in the TransactionRequestExtensions format and resends
        /// it. The bool result is true when the entry needs no further retry and false when it
        /// should stay queued.
        /// </summary>
        public static void RetryPurchaseProduct(string txJson, Action<bool> onComplete)
        {
            Log.Info("RetryPurchaseProduct", "Retrying transaction");

            s_RetryTXOnComplete = onComplete;

            TransactionRequest txRequest = new TransactionRequest();
            txRequest.InitializeFromJsonString(txJson);
            
            RetryRequest(txRequest, kConsumableTransactionEndpoint);
        }

		public static void GrantCurrencyAward(string itemId, Action<WalletTransactionResult> onComplete)
		{
			s_CurrentTXType = LocalTXQueue.TxTypes.GrantAward;
			// A new GUID on each call means that two awards for the same item reach the server as
			// separate transactions.
			RunTransaction(itemId, GenerateTransactionId(), onComplete, kAwardTransactionEndpoint);
		}

		public static void RetryGrantCurrencyAward(string txJson, Action<bool> onComplete)
		{
			Log.Info("RetryGrantCurrencyAward", "Retrying transaction");

			s_RetryTXOnComplete = onComplete;

			TransactionRequest txRequest = new TransactionRequest();
			txRequest.InitializeFromJsonString(txJson);
			
			RetryRequest(txRequest, kAwardTransactionEndpoint);
		}

		/// <summary>
		/// The session and connectivity checks call onComplete directly and return without going
		/// through OnComplete. As a result, s_OnComplete and s_ItemId stay set, and nothing is
		/// queued.
		/// </summary>
		static void RunTransaction(string itemId, string transactionId, Action<WalletTransactionResult> onComplete, string endpoint)
        {
            s_OnComplete = onComplete;
            s_ItemId = itemId;

            UserSession session = Authentication.Session;
            if (session == null)
            {
                Log.Warning("RunTransaction", "Session is null.  Unable to execute transaction.");
                
                WalletTransactionResult result = new WalletTransactionResult();
                result.Error = WalletTransactionResult.TransactionError.InvalidSession;
                result.ItemId = itemId;
                
                onComplete.Invoke(result);
                return;
            }

            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Log.Warning("RunTransaction", "Connection cannot be established.  Unable to execute transaction.");

                WalletTransactionResult result = new WalletTransactionResult();
                result.Error = WalletTransactionResult.TransactionError.NetworkFailure;
                result.ItemId = itemId;

                onComplete.Invoke(result);
                return;
            }
            
            var userId = session.UserID;
            var sessionKey = session.SessionID;

            // An empty user id is only logged; the request is still built and sent.
            if (string.IsNullOrEmpty(userId))
            {
                Log.Error("RunTransaction", "User ID is null or empty.");
            }

            var userIdAsLong = (long)0;
            // TryParse sets userIdAsLong to 0 on failure, so an id that cannot be parsed is sent
            // as user 0.
            if (!long.TryParse(userId, out userIdAsLong))
            {
                Log.Error("RunTransaction", "Could not parse long from user ID.");
            }

            Log.Info("RunTransaction", "Executing wallet transaction with server | userId: {0} | itemId : {1} | version: {2}", userId, itemId, ConfigSettings.ConfigVersion);

            var request = new TransactionRequest();
            request.UserId = userIdAsLong;
            request.ItemId = itemId;
            request.TransactionId = transactionId;
            request.Env = ConfigSettings.ServerEnv;
            request.Version = ConfigSettings.ConfigVersion;

            SendRequest(request, endpoint, userId, sessionKey);
        }

        static void SendRequest(TransactionRequest txRequest, string endpoint, string userId, string sessionKey)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            s_Serializer.Serialize(stream, txRequest);
            
            HTTPRequest request = CreateHTTPRequest(txRequest, endpoint, userId, sessionKey);

			// The callback is attached and s_CurrentTX is assigned before Send, so both are in
			// place whenever the reply arrives.
			request.WithCallback(OnResponse);
			s_CurrentTX = txRequest;
			request.Send();
        }


        /// <summary>
        /// Unlike RunTransaction, this does not check connectivity. A missing session reports
        /// false, so the entry stays queued.
        /// </summary>
        static void RetryRequest(IExtensible txRequest, string endpoint)
        {
            UserSession session = Authentication.Session;
            if (session == null)
            {
                Log.Warning("RetryRequest", "Session is null.  Unable to retry transaction.");
                OnRetryComplete(false);
                return;
            }

            var userId = session.UserID;
            var sessionKey = session.SessionID;

            HTTPRequest request = CreateHTTPRequest(txRequest, endpoint, userId, sessionKey);
			request.WithCallback(OnRetryResponse);
			request.Send();
        }

        /// <summary>
        /// Serializes any protobuf message with the shared Serializer into the request body, adds
        /// the user, session key, content type and country headers, and sets a 60-second timeout.
        /// Because it takes IExtensible, the retry path can send receipt requests as well as
        /// TransactionRequest.
        /// </summary>
        static HTTPRequest CreateHTTPRequest(IExtensible requestMessage, string endpoint, string userId, string sessionKey)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            s_Serializer.Serialize(stream, requestMessage);

            return new HTTPRequest(GAEHelper.Instance.CreateUri(endpoint))
                .WithPostMethod()
                .WithUser(userId)
                .WithSessionKey(sessionKey)
                .WithContentType("application/x-protobuf")
                .WithHeader("X-AppEngine-Country", "US")
                .WithData(stream.ToArray(), "application/x-protobuf")
                .WithTimeout(60.0f);
        }

        static void OnResponse(HTTPResponse response)
        {
            // Success needs both a success status and a body; a success status with no body falls
            // into the failure branch.
            if (response.IsSuccess && response.Bytes != null)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream(response.Bytes, false);
                TransactionResponse txResponse = (TransactionResponse)s_Serializer.Deserialize(stream, null, typeof(TransactionResponse));
                
                Log.Info("OnResponse", "Successfully executed wallet transaction with server");

                var balanceChange = System.Convert.ToInt32(txResponse.BalanceChange);
                var trueCurrencyChange = System.Convert.ToInt32(txResponse.TrueCurrencyChange);
                var grindCurrencyChange = System.Convert.ToInt32(txResponse.GrindCurrencyChange);

				var result = new WalletTransactionResult
				{ 
					ItemId = s_ItemId, 
					BalanceChange = balanceChange, 
					TrueCurrencyChange = trueCurrencyChange,
					GrindCurrencyChange = grindCurrencyChange,
					Error = WalletTransactionResult.TransactionError.None
				};

				// The caller's callback runs before LocalWallet.ModifyBalance, so code inside it
				// still sees the balance from before this change.
				OnComplete(result);
                LocalWallet.ModifyBalance(balanceChange);

            }
            else
            {
                // The as-cast gives null when the body is not a JSON object, which sends the
                // failure to the queueing branch below.
                var parsedResult = ZMiniJSON.Decode(response.Result) as System.Collections.Hashtable;
                Log.Warning("OnResponse", "Failed to execute wallet transaction for itemId: {0}", s_ItemId);

				var result = new WalletTransactionResult { ItemId = s_ItemId, BalanceChange = 0, Error = WalletTransactionResult.TransactionError.Unknown };

                // Example: {"error":{"code":14,"optionalParams":{"currencyAmountShortage":50}}}
                // gives InsufficientBalance with a CurrencyAmountShortage of 50. It is not queued,
                // because the server gave a definite answer.
                if (parsedResult != null && parsedResult.ContainsKey("error"))
                {
                    var serverValidationError = (System.Collections.Hashtable)parsedResult["error"];
                    var validationError = new ServerValidationError();
                    
                    var codeValueAsInt = System.Convert.ToInt32(serverValidationError["code"]);
                    validationError.Code = (ServerValidationError.ErrorCode)codeValueAsInt;
                    validationError.Description = (string)serverValidationError["description"];
                    validationError.ExceptionDetails = (string)serverValidationError["exceptionDetails"];
                    validationError.Message = (string)serverValidationError["message"];
                    Log.Warning("OnResponse", "Server returned error: {0}", validationError.Message);

                    result.Error = WalletTransactionResult.MapServerError(validationError.Code);

                    if (serverValidationError.ContainsKey("optionalParams"))
                    {
                        var optionalParams = (System.Collections.Hashtable)serverValidationError["optionalParams"];
                        if (optionalParams.ContainsKey("currencyAmountShortage"))
                        {
							result.CurrencyAmountShortage = System.Convert.ToInt32(optionalParams["currencyAmountShortage"]);
                        }
                    }

                }
                else
                {
                    // Without a readable server error, such as after a timeout or with a non-JSON
                    // body, the outcome is unknown. The request is therefore saved with its type
                    // for a later retry, and the caller still receives Unknown.
                    Log.Info("OnResponse", "Enqueuing failed transaction for retry");
                    LocalTXQueue.EnqueueTX(s_CurrentTX.ToJsonString(), s_CurrentTXType);
                }

                OnComplete(result);
                
            }
        }

        static void OnRetryResponse(HTTPResponse response)
        {
            // Here true means stop retrying: the server either accepted the request or rejected it
            // with a definite error code.
            if (!response.IsSuccess)
            {
                Log.Info("OnRetryResponse", "Retry failed");

                if (response.Result != null)
                {
                    var parsedResult = ZMiniJSON.Decode(response.Result) as System.Collections.Hashtable;

                    // if the server wanted the client to retry, it would have flagged it as such with different
                    // error handling
                    if (parsedResult != null && parsedResult.ContainsKey("error"))
                    {
                        var serverValidationError = (System.Collections.Hashtable)parsedResult["error"];
                        ServerValidationError.ErrorCode errorCode = (ServerValidationError.ErrorCode)System.Convert.ToInt32(serverValidationError["code"]);
                        Log.Info("OnRetryResponse", "Server returned error: {0}", errorCode.ToString());
                        Log.Info("OnRetryResponse", "Valid server error received, will not retry transaction");
                        OnRetryComplete(true);
                    }
                    else
                    {
                        Log.Info("OnRetryResponse", "Could not determine server error, will retry");
                        OnRetryComplete(false);
                    }
                }
                else
                {
                    Log.Info("OnRetryResponse", "Could not determine server error, will retry");
                    OnRetryComplete(false);
                }
            }
            else
            {
                Log.Info("OnRetryResponse", "Retry succeeded, no error");
                OnRetryComplete(true);
            }
        }

        /// <summary>
        /// Passes the bool through unchanged and does not clear the callback afterwards.
        /// </summary>
        static void OnRetryComplete(bool serverReponse)
        {
            if (s_RetryTXOnComplete != null)
            {
                s_RetryTXOnComplete(serverReponse);
            }
            else
            {
                Log.Error(ErrorType.Connectivity, "OnRetryComplete", "WalletTransactionManager.s_RetryOnComplete callback is null");
            }
        }

        /// <summary>
        /// Because the callback is cleared after the call, each RunTransaction delivers at most one
        /// result through this path.
        /// </summary>
        static void OnComplete(WalletTransactionResult transactionResult)
        {
            if (s_OnComplete != null)
            {
                s_OnComplete(transactionResult);
                s_OnComplete = null;
                s_ItemId = null;
            }
            else
            {
                Log.Error(ErrorType.Connectivity, "OnComplete", "WalletTransactionManager.s_onComplete callback is null");
            }
        }

        public static string GenerateTransactionId()
        {
            // A fresh random GUID in its standard 36-character text form.
            return System.Guid.NewGuid().ToString();
        }
    }
}

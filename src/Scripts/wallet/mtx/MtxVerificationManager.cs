/*
 * Sends store purchase receipts to the server for verification, reports the outcome, and replays
 * queued requests for the retry loop. VerifyReceipt checks the receipt and the session, then
 * dispatches by receipt type to a handler. The handler builds a protobuf request, records its JSON
 * form and queue type in static fields, and posts it. OnResponse turns the reply into an
 * MtxVerificationResult for the callback in s_OnComplete, and queues the recorded JSON in
 * LocalTXQueue when a failure carries no server error. The Retry methods rebuild a request from
 * queued JSON and report a bool through OnRetryResponse. All state sits in single static fields,
 * so each new call replaces what the previous call stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Serializer = com.ea.pets.model.Serializer;
using com.ea.pets.model.proto;
using leash.core.config;
using leash.core.iap;
using leash.core.logging;
using leash.core.network;
using leash.core.wallet.common;
using leash.core.wallet.common.models;
using leash.core.wallet.mtx;
using leash.core.wallet.mtx.models;
using ProtoBuf;

namespace leash.core.wallet.mtx
{
    public static class MtxVerificationManager
    {
        private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "MtxVerificationManager");
		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

        private const string kAppleVerificationEndpoint = "/rest/wallet/transact/appleReceipt";
        private const string kGoogleVerificationEndpoint = "/rest/wallet/transact/googleReceipt";

		private static Serializer s_Serializer = new Serializer();

        private static Action<MtxVerificationResult> s_OnComplete;
        /// <summary>
        /// These always describe the most recently sent first-attempt request, and OnResponse
        /// queues them as a pair. The initial PurchaseProduct type stays until a handler overwrites
        /// it.
        /// </summary>
        private static string s_CurrentTxJson;
        private static LocalTXQueue.TxTypes s_CurrentTxType = LocalTXQueue.TxTypes.PurchaseProduct;

        /// <summary>
        /// Verifies a transaction with the server and returns verification result data, such as the transaction status and user's new balance
        /// </summary>
        /// <param name="receipt">Receipt to verify that the transaction happened</param>
        /// <param name="onComplete">Action called when verification is complete</param>
        public static void VerifyReceipt( IMtxReceipt receipt, Action<MtxVerificationResult> onComplete )
        {
            // Stored before the checks so that the null-receipt and null-session exits below also
            // report through OnComplete.
            s_OnComplete = onComplete;

            if ( receipt == null )
            {
                Log.Warning( "VerifyReceipt", "IMtxReceipt is null.  Unable to verify transaction.");

                var result = new MtxVerificationResult();
                result.Error = MtxVerificationResult.VerificationError.Unknown;
                OnComplete( result );
                return;
            }

            var session = Authentication.Session;
			if ( session == null )
			{
				Log.Warning( "VerifyReceipt", "Session is null.  Unable to verify receipt." );
                
                var result = new MtxVerificationResult();
			    result.Error = MtxVerificationResult.VerificationError.InvalidSession;
			    OnComplete( result );
                return;
			}
			
			string userId = session.UserID;
			string sessionKey = session.SessionID;

            Log.Info("VerifyReceipt", "Verifying MTX with server.  Receipt type: {0}", receipt.GetType().ToString());

            // The lookup uses the exact runtime type. Any IMtxReceipt type missing from
            // s_receiptHandlers, DebugReceipt included, makes the indexer throw
            // KeyNotFoundException.
            s_receiptHandlers[receipt.GetType()].Invoke(receipt, userId, sessionKey);
        }
        
        /// <summary>
        /// Each handler receives the receipt plus the user ID and session key that VerifyReceipt
        /// read from the current session.
        /// </summary>
        private static Dictionary<Type, Action<IMtxReceipt, string, string>> s_receiptHandlers =
            new Dictionary<Type, Action<IMtxReceipt, string, string>>() 
            {
                {typeof (GoogleReceipt), VerifyGoogleReceipt},
                { typeof(AppleReceipt), VerifyAppleReceipt }
            };

        private static void VerifyGoogleReceipt(IMtxReceipt receipt, string userId, string sessionKey )
		{
			long parsedUserId = 0;
			// The request stores the user ID as a long, so a session ID such as "1001" becomes
			// 1001L. A non-numeric ID ends the attempt here without sending anything.
			if ( !long.TryParse( userId, out parsedUserId ) )
			{
				Log.Error( "VerifyGoogleReceipt", "Could not parse userId={0} as a long", userId );
				return;
			}
			// The cast always succeeds on this path, because s_receiptHandlers routes only exact
			// GoogleReceipt instances to this method.
			var googleReceipt = receipt as GoogleReceipt;
			var googleVerificationRequest = new GoogleVerificationRequest()
			{
			    UserId = parsedUserId,
			    Signature = googleReceipt.Signature,
                SignedData = googleReceipt.SignedData,
                Env = ConfigSettings.ServerEnv,
                Version = ConfigSettings.ConfigVersion
			};

		    // Recorded before sending so OnResponse can queue this request for RetryTXsCoroutine.
		    // The JSON holds only defId, signature, signedData and userId, so the Env and Version
		    // set above do not carry into a retry.
		    s_CurrentTxType = LocalTXQueue.TxTypes.GoogleReceipt;
            s_CurrentTxJson = googleVerificationRequest.ToJsonString();
		    SendRequest( googleVerificationRequest, kGoogleVerificationEndpoint, userId, sessionKey );
		}

        public static void RetryVerifyGoogleReceipt( string txJson, Action<bool> onComplete )
        {
            Log.Info( "RetryVerifyGoogleReceipt", "Retrying transaction" );
            // RetryTXsCoroutine starts one retry at a time, and this field holds that retry's
            // callback until OnRetryComplete calls it.
            s_RetryTxOnComplete = onComplete;

            var googleVerificationRequest = new GoogleVerificationRequest();
            // The JSON is the text recorded by a verify handler and queued by OnResponse. Any
            // field missing from it stays at the new request's default.
            googleVerificationRequest.InitializeFromJsonString( txJson );

		    RetryRequest( googleVerificationRequest, kGoogleVerificationEndpoint );
        }

        private static void VerifyAppleReceipt(IMtxReceipt receipt, string userId, string sessionKey)
		{
			long parsedUserId = 0;
			if ( !long.TryParse( userId, out parsedUserId ) )
			{
				Log.Error( "VerifyAppleReceipt", "Could not parse userId={0} as a long", userId );
				return;
			}
			var appleReceipt = receipt as AppleReceipt;
			var appleVerificationRequest = new AppleReceiptVerificationRequest()
			{
				UserId = parsedUserId,
				Receipt = appleReceipt.Receipt,
                Env = ConfigSettings.ServerEnv,
                Version = ConfigSettings.ConfigVersion,
				TransactionId = appleReceipt.TransactionId
			};

            // Recorded for the same reason as the Google path. The AppleReceipt type tells
            // RetryTXsCoroutine to call RetryVerifyAppleReceipt.
            s_CurrentTxType = LocalTXQueue.TxTypes.AppleReceipt;
            s_CurrentTxJson = appleVerificationRequest.ToJsonString();
            SendRequest( appleVerificationRequest, kAppleVerificationEndpoint, userId, sessionKey );
		}

        public static void RetryVerifyAppleReceipt( string txJson, Action<bool> onComplete )
        {
            Log.Info( "RetryVerifyAppleReceipt", "Retrying transaction" );
            s_RetryTxOnComplete = onComplete;

            var appleVerificationRequest = new AppleReceiptVerificationRequest();
            appleVerificationRequest.InitializeFromJsonString( txJson );
		    RetryRequest( appleVerificationRequest, kAppleVerificationEndpoint );
        }

        private static void SendRequest( IExtensible protoObject, string endpoint, string userId, string sessionKey )
        {
			// First attempts go to OnResponse and retries go to OnRetryResponse. The first path
			// produces an MtxVerificationResult and may queue the request, while a retry only
			// reports whether the queued item can be dropped.
			var request = CreateHTTPRequest( protoObject, endpoint, userId, sessionKey )
                .WithCallback( OnResponse );

			request.Send();
        }

        private static void RetryRequest( IExtensible protoObject, string endpoint )
        {
            // The session is read at retry time, because none is stored with the queued JSON. With
            // no session, false is reported, which makes RetryTXsCoroutine keep the transaction
            // queued.
            var session = Authentication.Session;
            if ( session == null )
            {
                Log.Warning( "RetryRequest", "Session is null.  Unable to retry receipt verification." );
                OnRetryComplete( false );
                return;
            }

            string userId = session.UserID;
            string sessionKey = session.SessionID;

            var request = CreateHTTPRequest( protoObject, endpoint, userId, sessionKey )
                .WithCallback( OnRetryResponse );

            request.Send();
        }

		private static HTTPRequest CreateHTTPRequest(IExtensible protoObject, string endpoint, string userId, string sessionKey)
		{
			// The body is the protobuf encoding of protoObject, posted with a protobuf content
			// type. The user ID and session key are attached via WithUser and WithSessionKey, the
			// country header is fixed to "US", and the timeout value is 60.
			var stream = new MemoryStream();
			s_Serializer.Serialize( stream, protoObject );
			
			string uri = Singleton<GAEHelper>.Instance.CreateUri( endpoint );
			
			var request = new HTTPRequest( uri )
				.WithPostMethod()
				.WithUser( userId )
				.WithSessionKey( sessionKey )
				.WithContentType( "application/x-protobuf" )
				.WithHeader( "X-AppEngine-Country", "US" )
				.WithData( stream.ToArray(), "application/x-protobuf" )
				.WithTimeout(60);

			return request;
		}

        private static void OnRetryResponse( HTTPResponse response )
        {
            // A failed retry whose body holds an "error" object means the server gave a definite
            // answer, so true is reported and the item is dropped. A failure with no readable
            // error, such as a null Result, reports false so the item is queued again.
            if ( !response.IsSuccess )
            {
                Log.Info( "OnRetryResponse", "Retry failed" );

                if ( response.Result != null )
                {
                    var responseTable = ZMiniJSON.Decode( response.Result ) as Hashtable;
                    if ( responseTable != null && responseTable.ContainsKey( "error" ) )
                    {
                        var errorTable = (Hashtable)responseTable[ "error" ];
                        int code =  Convert.ToInt32(errorTable[ "code" ]);
                        // Duplicate and invalid receipts get their own error logs, but every
                        // parsed code, listed here or not, ends in true below.
                        switch ( (ServerValidationError.ErrorCode)code )
                        {
                            case ServerValidationError.ErrorCode.ReceiptDuplicate:
                                Log.Error( "OnRetryResponse", "ReceiptDuplicate! Must have failed the first time" );
                                break;
                            case ServerValidationError.ErrorCode.ReceiptInvalid:
                                Log.Error( "OnRetryResponse", "ReceiptInvalid! That should not have happened" );
                                break;
                        }

                        Log.Info( "OnRetryResponse", "Valid server error received, will not retry transaction" );
                        OnRetryComplete( true );
                        return;
                    }
                }

                Log.Info( "OnRetryResponse", "Could not determine server error, will retry" );
                OnRetryComplete( false );
            }
            else
            {
                // Success also reports true; RetryTXCB then dequeues the item and refreshes the
                // balance.
                Log.Info( "OnRetryResponse", "Retry succeeded, no error" );
                OnRetryComplete( true );
            }
        }
        
        private static void OnResponse( HTTPResponse response )
		{
			MtxVerificationResult result;

			// A success status with no body bytes is handled on the failure path below.
			if ( response.IsSuccess && response.Bytes != null )
			{
				Log.Info( "OnResponse", "Successfully verified and processed MTX transaction" );

				var stream = new MemoryStream(response.Bytes, false);
				// The body is a protobuf TransactionResponse. Balance and BalanceChange are
				// narrowed to int, and Convert.ToInt32 throws OverflowException for values outside
				// the int range.
				var transactionResponse = s_Serializer.Deserialize( stream, null, typeof(TransactionResponse) ) as TransactionResponse;

                result = new MtxVerificationResult
                {
                    NewBalance = Convert.ToInt32( transactionResponse.Balance ),
                    BalanceChange =  Convert.ToInt32( transactionResponse.BalanceChange ),
                    Error = MtxVerificationResult.VerificationError.None
                };
                OnComplete( result );
				return;
			}

			Log.Warning( "OnResponse", "Failed to verify and process MTX transaction" );

            // Unknown stays the result unless the body carries a server error object.
            result = new MtxVerificationResult
            {
                Error = MtxVerificationResult.VerificationError.Unknown
            };

            var responseTable = ZMiniJSON.Decode( response.Result ) as Hashtable;
            if ( responseTable != null && responseTable.ContainsKey( "error" ) )
			{
                var errorTable = (Hashtable)responseTable[ "error" ];
                var error = new ServerValidationError();
                int code = Convert.ToInt32(errorTable[ "code" ]);
                error.Code = (ServerValidationError.ErrorCode)code;
                error.Description = (string)errorTable[ "description" ];
                error.ExceptionDetails = (string)errorTable[ "exceptionDetails" ];
                error.Message = (string)errorTable[ "message" ];
                
                Log.Warning( "OnResponse", "Server returned error: {0}", error.Message );
				
                // For example, a ReceiptInvalid code gives InvalidReceipt, and any code
                // MapServerError does not list gives Unknown.
                result.Error = MtxVerificationResult.MapServerError( error.Code );
			}
            else
            {
                // Without a server error the outcome is undetermined, so the last recorded request
                // is queued for RetryTXsCoroutine. The caller still receives Unknown.
                LocalTXQueue.EnqueueTX( s_CurrentTxJson, s_CurrentTxType );
            }

            OnComplete( result );
        }

        private static Action<bool> s_RetryTxOnComplete;
        private static void OnRetryComplete( bool serverReponse )
        {
            if ( s_RetryTxOnComplete != null )
            {
                s_RetryTxOnComplete( serverReponse );
            }
            else
            {
                Log.Warning( "OnRetryComplete", "MtxVerificationManager.s_RetryOnComplete callback is null" );
            }
        }

        private static void OnComplete( MtxVerificationResult verificationResult )
        {
            // Nothing clears the callback after it runs, so it stays set until the next
            // VerifyReceipt replaces it.
            if ( s_OnComplete != null )
            {
                s_OnComplete( verificationResult );
            }
            else
            {
                Log.Warning( "OnComplete", "MtxVerificationManager.s_OnComplete callback is null" );
            }
        }
    }
}

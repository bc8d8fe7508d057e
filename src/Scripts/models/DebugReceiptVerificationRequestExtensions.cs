/*
 * Converts a debug receipt verification request to and from a flat JSON object, so the request can
 * be kept as text and rebuilt later. ToJsonString writes four fields under the keys below.
 * InitializeFromJsonString reads the same keys back into an existing request and logs each absent
 * key instead of stopping.
 */
using System;
using System.Collections;
using com.ea.pets.model.proto;
using leash.core.logging;

namespace leash.core.wallet.mtx.models
{
	public static class DebugReceiptVerificationRequestExtensions
	{
        /// <summary>
        /// Both directions use these key names, so renaming one stops older JSON from restoring
        /// that field.
        /// </summary>
        private const string kDefId = "defId";
        private const string kProductId = "productId";
        private const string kTransactionId = "txId";
        private const string kUserId = "userId";

        private static LogEmitter s_LogEmitter = new LogEmitter( LogGroups.Service, "DebugReceiptVerificationRequestExtensions" );
		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}
		
		public static string ToJsonString( this DebugReceiptVerificationRequest request )
		{
			Hashtable requestTable = new Hashtable();
			requestTable.Add( kDefId, request.DefId );
			requestTable.Add( kProductId, request.ProductId );
			requestTable.Add( kTransactionId, request.TransactionId );
			requestTable.Add( kUserId, request.UserId );
			
			string serializedJson = ZMiniJSON.Encode( requestTable );
			return serializedJson;
		}
		
		public static void InitializeFromJsonString( this DebugReceiptVerificationRequest request, string jsonString )
		{
			// The decoded value must be a Hashtable: any other non-null result fails the cast, and
			// null makes the first Contains call throw. An absent key leaves that property at the
			// value the request already held.
			var requestTable = (Hashtable)ZMiniJSON.Decode( jsonString );
			
			if ( requestTable.Contains( kDefId ) )
				request.DefId = (string)requestTable[ kDefId ];
			else
				Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kDefId );
			
			if ( requestTable.Contains( kProductId ) )
				request.ProductId = (string)requestTable[ kProductId ];
			else
				Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kProductId );

            if ( requestTable.Contains( kTransactionId ) )
                request.TransactionId = (string)requestTable[ kTransactionId ];
            else
                Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kTransactionId );

			// A JSON number may decode as any numeric type, and Convert.ToInt64 normalises it; for
			// example, a decoded 12345 becomes 12345L.
			if ( requestTable.Contains( kUserId ) )
				request.UserId = Convert.ToInt64( requestTable[ kUserId ] );
			else
				Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kUserId );
		}
	}
}

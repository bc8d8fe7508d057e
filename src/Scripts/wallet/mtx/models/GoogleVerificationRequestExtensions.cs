/*
 * Converts a Google verification request to and from a flat JSON object, so the request can be
 * queued as text and rebuilt for a retry. ToJsonString writes four fields under the keys below.
 * InitializeFromJsonString reads them back into an existing request and logs each missing key
 * instead of failing.
 */
using System;
using System.Collections;
using com.ea.pets.model.proto;
using leash.core.logging;

namespace leash.core.wallet.mtx.models
{
    public static class GoogleVerificationRequestExtensions
    {
        /// <summary>
        /// Both directions share these key names, so renaming one stops queued JSON from restoring
        /// that field.
        /// </summary>
        private const string kDefId = "defId";
        private const string kSignature = "signature";
        private const string kSignedData = "signedData";
        private const string kUserId = "userId";

        private static LogEmitter s_LogEmitter = new LogEmitter( LogGroups.Service, "GoogleVerificationRequestExtensions" );
        private static LogEmitter Log
        {
            get { return s_LogEmitter; }
        }
		
        public static string ToJsonString( this GoogleVerificationRequest request )
        {
            var requestTable = new Hashtable();
            requestTable.Add(kDefId, request.DefId);
            requestTable.Add(kSignature, request.Signature);
			requestTable.Add(kSignedData, request.SignedData);
			// UserId is written as a JSON number and read back through Convert.ToInt64 below.
			requestTable.Add(kUserId, request.UserId);

			string serializedJson = ZMiniJSON.Encode( requestTable );
			return serializedJson;
		}
		
		public static void InitializeFromJsonString( this GoogleVerificationRequest request, string jsonString )
		{
			// The decoded value must be a Hashtable: any other non-null result fails the cast, and
			// null makes the first Contains call throw. An absent key leaves that property
			// unchanged.
			var requestTable = (Hashtable)ZMiniJSON.Decode( jsonString );
			
			if ( requestTable.Contains( kDefId ) )
				request.DefId = (string)requestTable[ kDefId ];
			else
				Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kDefId );
			
			if ( requestTable.Contains( kSignature ) )
				request.Signature = (string)requestTable[ kSignature ];
			else
				Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kSignature );

			if ( requestTable.Contains( kSignedData ) )
				request.SignedData = (string)requestTable[ kSignedData ];
			else
				Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kSignedData );

			// The decoded number's runtime type may not be long, and Convert.ToInt64 normalises
			// it; for example, 1001 becomes 1001L.
			if ( requestTable.Contains( kUserId ) )
				request.UserId = Convert.ToInt64( requestTable[ kUserId ] );
			else
				Log.Error( "InitializeFromJsonString", "jsonString does not contain {0}", kUserId );
		}
	}
}

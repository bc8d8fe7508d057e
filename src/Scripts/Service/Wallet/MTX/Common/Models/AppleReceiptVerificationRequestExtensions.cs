/*
 * Converts AppleReceiptVerificationRequest to and from a flat JSON object with the keys defId,
 * receipt and userId, using ZMiniJSON. LocalTXQueue calls InitializeFromJsonString to rebuild
 * queued Apple receipt requests.
 */
using System;
using System.Collections;
using com.ea.pets.model.proto;
using leash.core.logging;

namespace leash.core.wallet.mtx.models
{
    public static class AppleReceiptVerificationRequestExtensions
    {
        const string kDefId = "defId";
        const string kReceipt = "receipt";
        const string kUserId = "userId";

        static LogEmitter s_LogEmitter;
        static LogEmitter Log
        {
            get { return s_LogEmitter; }
        }

        static AppleReceiptVerificationRequestExtensions()
        {
            s_LogEmitter = new LogEmitter(LogGroups.Service, "AppleReceiptVerificationRequestExtensions");
        }

        public static string ToJsonString(this AppleReceiptVerificationRequest request)
        {
            Hashtable obj = new Hashtable();
            obj.Add(kDefId, request.DefId);
            obj.Add(kReceipt, request.Receipt);
            // UserId is added as its numeric value, while TransactionRequestExtensions writes it
            // as a string; the reader below accepts both forms.
            obj.Add(kUserId, request.UserId);

            var toReturn = ZMiniJSON.Encode(obj);

            return toReturn;
        }

        /// <summary>
        /// The decoded JSON must be an object, because it is cast to Hashtable. Each missing key is
        /// only logged and its field is left as it was, so partial JSON still yields a request.
        /// </summary>
        public static void InitializeFromJsonString(this AppleReceiptVerificationRequest request, string jsonString)
        {
            var decodedJson = (Hashtable)ZMiniJSON.Decode(jsonString);

            if (decodedJson.Contains(kDefId))
            {
                request.DefId = (string)decodedJson[kDefId];
            }
            else
            {
                Log.Error("InitializeFromJsonString", "jsonString does not contain {0}", kDefId);
            }

            if (decodedJson.Contains(kReceipt))
            {
                request.Receipt = (string)decodedJson[kReceipt];
            }
            else
            {
                Log.Error("InitializeFromJsonString", "jsonString does not contain {0}", kReceipt);
            }

            if (decodedJson.Contains(kUserId))
            {
                // Convert.ToInt64 accepts the id whether the JSON held it as a number or as a
                // digit string.
                request.UserId = System.Convert.ToInt64(decodedJson[kUserId]);
            }
            else
            {
                Log.Error("InitializeFromJsonString", "jsonString does not contain {0}", kUserId);
            }
        }
    }
}

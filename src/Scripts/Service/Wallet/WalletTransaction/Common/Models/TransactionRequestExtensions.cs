/*
 * Converts TransactionRequest to and from a flat JSON object with the keys defId, itemId, txId and
 * userId, using ZMiniJSON. WalletTransactionManager writes this JSON when it queues a failed
 * transaction. The retry methods and LocalTXQueue read it back.
 */
using System;
using System.Collections;
using System.Linq;
using com.ea.pets.model.proto;
using JsonFx.Json;
using leash.core.logging;
using ProtoBuf;

namespace leash.core.wallet.common.models
{
    public static class TransactionRequestExtensions
    {
        const string kDefId = "defId";
        const string kItemId = "itemId";
        const string kTransactionId = "txId";
        const string kUserId = "userId";
        
        static LogEmitter s_LogEmitter;
        static LogEmitter Log
        {
            get { return s_LogEmitter; }
        }

        static TransactionRequestExtensions()
        {
            s_LogEmitter = new LogEmitter(LogGroups.Service, "TransactionRequestExtensions");
        }

        /// <summary>
        /// Only these four fields are written; Env and Version, which RunTransaction sets, are not
        /// part of the JSON.
        /// </summary>
        public static string ToJsonString(this TransactionRequest txRequest)
        {
            Hashtable obj = new Hashtable();
            obj.Add(kDefId, txRequest.DefId);
            obj.Add(kItemId, txRequest.ItemId);
            obj.Add(kTransactionId, txRequest.TransactionId);
            // UserId is written as a plain digit string, e.g. 12345 becomes "12345", which
            // InitializeFromJsonString turns back into 12345 with Convert.ToInt64.
            obj.Add(kUserId, txRequest.UserId.ToString("0"));

            var toReturn = ZMiniJSON.Encode(obj);

            return toReturn;
        }


        /// <summary>
        /// The decoded JSON must be an object for the Hashtable cast. Each missing key is only
        /// logged and leaves its field as it was, so a partial entry still produces a request.
        /// </summary>
        public static void InitializeFromJsonString(this TransactionRequest txRequest, string jsonString)
        {
            var decodedJson = (Hashtable)ZMiniJSON.Decode(jsonString);

            if (decodedJson.Contains(kDefId))
            {
                txRequest.DefId = (string)decodedJson[kDefId];
            }
            else
            {
                Log.Error("InitializeFromJsonString", "jsonString does not contain {0}", kDefId);
            }

            if (decodedJson.Contains(kItemId))
            {
                txRequest.ItemId = (string)decodedJson[kItemId];
            }
            else
            {
                Log.Error("InitializeFromJsonString", "jsonString does not contain {0}", kItemId);
            }

            if (decodedJson.Contains(kTransactionId))
            {
                txRequest.TransactionId = (string)decodedJson[kTransactionId];
            }
            else
            {
                Log.Error("InitializeFromJsonString", "jsonString does not contain {0}", kTransactionId);
            }

            if (decodedJson.Contains(kUserId))
            {
                txRequest.UserId = System.Convert.ToInt64(decodedJson[kUserId]);
            }
            else
            {
                Log.Error("InitializeFromJsonString", "jsonString does not contain {0}", kUserId);
            }
        }
    }
}

/*
 * Keeps failed wallet transactions in a first-in, first-out list of strings, so they can be sent
 * again later. The list is stored in local user data under the key "LocalTXQueue". Each entry is
 * the numeric TxTypes value written as text, followed directly by the request JSON; EnqueueTX
 * builds that string, and GetTypeFor and RetrieveTxJson split it again by position. Every public
 * method reloads the list from zCurrentUser, and the ones that change it write it back and save
 * the local store at once. DequeueTX turns the head entry back into a protobuf request object
 * chosen by its type prefix.
 */
using System;
using com.ea.pets.model.proto;
using leash.core.logging;
using leash.core.wallet.common.models;
using leash.core.wallet.mtx.models;
using ProtoBuf;

public static class LocalTXQueue
{
	/// <summary>
	/// Width of the type prefix. It fits only because every TxTypes value lies between 10 and 99,
	/// so Convert.ToString always yields two digits; a value below 10 or above 99 would shift where
	/// the JSON starts.
	/// </summary>
	const int kTxTypeLength = 2;

    /// <summary>
    /// These numbers are written into saved queue entries, so changing an existing value would
    /// misread entries already stored.
    /// </summary>
    public enum TxTypes
    {
		PurchaseProduct = 10,
		GrantAward = 11,
        AppleReceipt = 12,
        GoogleReceipt = 13,
		DebugReceipt = 14
    }

    static LogEmitter s_LogEmitter;
    static LogEmitter Log
    {
        get { return s_LogEmitter; }
    }

    static LocalTXQueue()
    {
        s_LogEmitter = new LogEmitter(LogGroups.Service, "LocalTXQueue");
    }

    public static void EnqueueTX(string jsonTx, TxTypes txType)
    {
        Log.Info("EnqueueTX", "Enqueuing transaction of type {0}", txType.ToString());

		// Example: GrantAward with the JSON {"a":1} is stored as 11{"a":1}.
		var encodedString = Convert.ToString((int)txType) + jsonTx;

        var txQueue = zCurrentUser.instance.getList("LocalTXQueue", UserDataStore.Local);
		txQueue.Add(encodedString);
        zCurrentUser.instance.setList("LocalTXQueue", txQueue, UserDataStore.Local);
        zCurrentUser.instance.save(UserDataStore.Local, "Enqueue Transaction");
    }


    public static IExtensible DequeueTX()
    {
        Log.Info("DequeueTX", "Dequeuing transaction");

        var txQueue = zCurrentUser.instance.getList("LocalTXQueue", UserDataStore.Local);
        if (txQueue == null || txQueue.Count < 1)
        {
            return null;
        }

        var encodedString = (string)txQueue[0];

        // The entry is removed and saved before it is parsed, so an entry that Deserialize cannot
        // turn into an object is dropped rather than kept.
        txQueue.RemoveAt(0);

        zCurrentUser.instance.setList("LocalTXQueue", txQueue, UserDataStore.Local);
        zCurrentUser.instance.save(UserDataStore.Local, "Dequeue Transaction");

        return Deserialize(encodedString);
    }


    /// <summary>
    /// True when at least one entry is queued; a missing list counts as empty.
    /// </summary>
    public static bool IsFailedTX()
    {
        var txQueue = zCurrentUser.instance.getList("LocalTXQueue", UserDataStore.Local);
        
        if (txQueue == null)
        {
            return false;
        }

        return txQueue.Count > 0;
    }

    public static TxTypes GetNextTXType()
    {
        var txQueue = zCurrentUser.instance.getList("LocalTXQueue", UserDataStore.Local);
        // With a missing or empty list this returns AppleReceipt, the same value a real Apple
        // entry gives, so IsFailedTX is the way to tell the two cases apart.
        if (txQueue == null || txQueue.Count < 1)
        {
            return TxTypes.AppleReceipt;
        }

        var encodedString = (string)txQueue[0];

        return GetTypeFor(encodedString);
    }

    static TxTypes GetTypeFor(string txJson)
    {
		Log.Info("GetTypeFor", "txJson: {0}", txJson);

		// Reads the first two characters as a decimal number and casts it without a range check. A
		// number that names no member gives an enum value that Deserialize sends to its default
		// branch, and a string shorter than two characters makes Substring throw.
		TxTypes txType = (TxTypes)Convert.ToInt32(txJson.Substring(0, kTxTypeLength));

        return txType;
    }

    public static string PeekTX()
    {
        var txQueue = zCurrentUser.instance.getList("LocalTXQueue", UserDataStore.Local);
        if (txQueue == null || txQueue.Count < 1)
        {
            return null;
        }

        // Returns the head entry's JSON without its prefix and leaves the queue unchanged.
        var encodedString = (string)(txQueue[0]);

        return RetrieveTxJson(encodedString);
    }

    static IExtensible Deserialize(string encodedString)
    {
        var type = GetTypeFor(encodedString);
        var decodedString = RetrieveTxJson(encodedString);

        Log.Info("Deserialize", "Deserializing transaction of type {0}", type.ToString());

        // PurchaseProduct and GrantAward entries both become a TransactionRequest, while each of
        // the three receipt types has its own request class.
        switch (type)
        {
        	case TxTypes.AppleReceipt:						    
				com.ea.pets.model.proto.AppleReceiptVerificationRequest appleRcpt = new com.ea.pets.model.proto.AppleReceiptVerificationRequest();
				appleRcpt.InitializeFromJsonString(decodedString);
				return appleRcpt;

		    case TxTypes.DebugReceipt:						    
				com.ea.pets.model.proto.DebugReceiptVerificationRequest debugRcpt = new com.ea.pets.model.proto.DebugReceiptVerificationRequest();
				debugRcpt.InitializeFromJsonString(decodedString);
				return debugRcpt;

            case TxTypes.GoogleReceipt:
				com.ea.pets.model.proto.GoogleVerificationRequest googleRcpt = new com.ea.pets.model.proto.GoogleVerificationRequest();
				googleRcpt.InitializeFromJsonString(decodedString);
				return googleRcpt;

            case TxTypes.PurchaseProduct:
            case TxTypes.GrantAward:
                TransactionRequest txRequest = new TransactionRequest();
                txRequest.InitializeFromJsonString(decodedString);
                return txRequest;
            default:
                Log.Error("Deserialize", "Invalid transaction type, unable to deserialize");
                return null;
        }
    }

    /// <summary>
    /// Everything after the two-character type prefix.
    /// </summary>
    static string RetrieveTxJson(string encodedString)
    {
        return encodedString.Substring(kTxTypeLength);
    }
}

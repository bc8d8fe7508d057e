/*
 * Saves one pair of product id and transaction id as a small JSON object under a caller-chosen key
 * in local user data, and reads it back into ref parameters. WriteJournal overwrites any earlier
 * entry under that key and saves the local store at once.
 */
using System.Collections.Generic;
using leash.core.logging;

namespace leash.core.wallet
{
	public class TransactionJournalUtil
	{
        const string kJournalKeyProductId = "productId";
        const string kJournalKeyTransactionId = "transactionId";

		public static void WriteJournal(string journalKey, string productId, string transactionId)
		{
			Dictionary<string, object> newEntry = new Dictionary<string, object>();
			newEntry[kJournalKeyProductId] = productId;
			newEntry[kJournalKeyTransactionId] = transactionId;

            var json = MiniJSON.Json.Serialize(newEntry);

			zCurrentUser.instance.setString(journalKey, json, UserDataStore.Local);
			zCurrentUser.instance.save(UserDataStore.Local, "Write Transaction Journal");
		}

		public static void GetJournalInfo(string journalKey, ref string productId, ref string transactionId)
		{
			StaticLogEmitter.Info(LogGroups.Util, "TransactionJournalUtil", "GetJournalInfo", "Getting journal info");

			// When nothing is stored, the default text "null" parses to no object, so the method
			// returns with productId and transactionId unchanged.
			var journalContent = zCurrentUser.instance.getString(journalKey, "null", UserDataStore.Local);
			Dictionary<string, object> journalEntry = null;
			try
			{
				journalEntry = MiniJSON.Json.Deserialize(journalContent) as Dictionary<string, object>;
			}
			catch (System.Exception e)
			{
				StaticLogEmitter.Warning(LogGroups.Util, "TransactionJournalUtil", "GetJournalInfo",  "Failed to parse journal json: {0}", e);				
			}

			if(journalEntry == null)
			{
				StaticLogEmitter.Info(LogGroups.Util, "TransactionJournalUtil", "GetJournalInfo",  "Journal does not exist.");
				return;			
			}

			// If productId is present but transactionId is not, productId is already assigned
			// before the exception is thrown. A value that is not a string becomes null.
			try
			{
				productId = journalEntry[kJournalKeyProductId] as string;
				transactionId = journalEntry[kJournalKeyTransactionId] as string;
			}
			catch (KeyNotFoundException e)
			{
				StaticLogEmitter.Warning(LogGroups.Util, "TransactionJournalUtil", "GetJournalInfo",  "Failed to parse journal json: {0}", e);
            }

		}
	}	
}

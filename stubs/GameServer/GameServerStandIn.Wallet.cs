// Stand-in for the game server's wallet (coins kept on the server); part of GameServerStandIn. Each user's wallet starts with
// the app config's seededCurrency. Requests and answers are protobuf (TransactionRequest, GoogleVerificationRequest ->
// TransactionResponse {Balance, BalanceChange, TrueCurrencyChange, GrindCurrencyChange}); a refusal is 400 with
// {"error":{"code","message","description","exceptionDetails"[,"optionalParams"]}} (the game's ServerValidationError codes).
//   /rest/wallet/balance                          GET   the user's balance
//   /rest/wallet/transact/googleReceipt           POST  a Google Play receipt: the coins (quantityBase) of the mtxProducts entry whose
//                                                       google_id is the receipt's productId are added, once per order. The receipt
//                                                       must be one the billing stand-in signed for that order (Signature
//                                                       "stand-in-signature:<orderId>", purchaseState 0): else 12 ReceiptInvalid; an
//                                                       order already redeemed: 11 ReceiptDuplicate
//   /rest/wallet/transact/purchase                POST  spends the cost of the purchaseProducts entry ItemId: 15 InvalidTransactionRequest
//                                                       for an unknown item, 14 InsufficientBalance (optionalParams.currencyAmountShortage)
//   /rest/wallet/transact/award                   POST  adds the quantity of the rewardItems entry ItemId: 16 UserIneligibleForAward
//                                                       for an unknown item
//   /rest/wallet/supersonic/isCallbackReady/{id}  GET   404: no ad network ever reports a watched video
// A purchase or award is applied once per TransactionId: a repeat answers the first answer again. Apple receipts are not
// served (the game is the Android build). WalletUnavailable makes the wallet answer 503 with a plain-text body, as a server
// behind a failing proxy would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class GameServerStandIn
	{
		private const string kStoreSignaturePrefix = "stand-in-signature:";

		private const int kReceiptDuplicate = 11;
		private const int kReceiptInvalid = 12;
		private const int kInsufficientBalance = 14;
		private const int kInvalidTransactionRequest = 15;
		private const int kUserIneligibleForAward = 16;

		private class Wallet
		{
			public long Balance;
			public readonly HashSet<string> RedeemedOrders = new HashSet<string>();
			public readonly Dictionary<string, byte[]> Transactions = new Dictionary<string, byte[]>();
		}

		private readonly Dictionary<string, Wallet> m_Wallets = new Dictionary<string, Wallet>();

		/// <summary>While true the wallet endpoints answer 503 "Service Unavailable" (plain text).</summary>
		public bool WalletUnavailable { get; set; }

		/// <summary>The coins the server holds for the user.</summary>
		public long WalletBalance(string userId)
		{
			lock (m_Lock)
			{
				return WalletOf(userId).Balance;
			}
		}

		/// <summary>Sets the coins the server holds for the user.</summary>
		public void SetWalletBalance(string userId, long balance)
		{
			lock (m_Lock)
			{
				WalletOf(userId).Balance = balance;
			}
		}

		private int AnswerWallet(RecordedRequest request, string[] parts, ref byte[] answer, ref string contentType)
		{
			if (parts.Length < 3 || parts[0] != "rest" || parts[1] != "wallet")
			{
				return 0;
			}
			if (WalletUnavailable)
			{
				contentType = "text/plain";
				answer = Encoding.UTF8.GetBytes("Service Unavailable");
				return 503;
			}
			User user;
			int status = Authorize(request, null, out user);
			if (status != 200)
			{
				return status;
			}
			contentType = "application/x-protobuf";
			string endpoint = string.Join("/", parts, 2, parts.Length - 2);
			if (endpoint == "balance" && request.Method == "GET")
			{
				lock (m_Lock)
				{
					answer = TransactionResponse(WalletOf(user.Id).Balance, 0, 0, 0);
				}
				return 200;
			}
			if (parts.Length == 5 && parts[2] == "supersonic" && parts[3] == "isCallbackReady" && request.Method == "GET")
			{
				contentType = "application/json";
				return 404;
			}
			if (request.Method != "POST")
			{
				return 0;
			}
			switch (endpoint)
			{
				case "transact/googleReceipt":
					return RedeemGoogleReceipt(request, user, ref answer, ref contentType);
				case "transact/purchase":
					return Transact(request, user, true, ref answer, ref contentType);
				case "transact/award":
					return Transact(request, user, false, ref answer, ref contentType);
			}
			return 0;
		}

		private int RedeemGoogleReceipt(RecordedRequest request, User user, ref byte[] answer, ref string contentType)
		{
			string signature = null;
			string signedData = null;
			foreach (Proto.Field field in Proto.Read(request.Body))
			{
				if (field.Number == 2)
				{
					signature = Encoding.UTF8.GetString(field.Bytes);
				}
				else if (field.Number == 3)
				{
					signedData = Encoding.UTF8.GetString(field.Bytes);
				}
			}

			JObject purchase = null;
			try
			{
				purchase = JObject.Parse(signedData ?? string.Empty);
			}
			catch (Exception)
			{
			}
			string orderId = purchase == null ? null : (string)purchase["orderId"];
			string productId = purchase == null ? null : (string)purchase["productId"];
			bool paid = purchase != null && purchase["purchaseState"] != null && (int)purchase["purchaseState"] == 0;
			if (string.IsNullOrEmpty(orderId) || !paid || signature != kStoreSignaturePrefix + orderId)
			{
				return Refuse(kReceiptInvalid, "The receipt's signature does not match its purchase data", null, ref answer, ref contentType);
			}
			JObject product = FindConfigEntry("mtxProducts", "google_id", productId);
			if (product == null)
			{
				return Refuse(kReceiptInvalid, "Unknown product " + productId, null, ref answer, ref contentType);
			}

			long coins = product["quantityBase"] == null ? 0 : (long)product["quantityBase"];
			lock (m_Lock)
			{
				Wallet wallet = WalletOf(user.Id);
				if (!wallet.RedeemedOrders.Add(orderId))
				{
					return Refuse(kReceiptDuplicate, "Order " + orderId + " was already redeemed", null, ref answer, ref contentType);
				}
				wallet.Balance += coins;
				answer = TransactionResponse(wallet.Balance, coins, coins, 0);
			}
			return 200;
		}

		private int Transact(RecordedRequest request, User user, bool spend, ref byte[] answer, ref string contentType)
		{
			string itemId = null;
			string transactionId = null;
			foreach (Proto.Field field in Proto.Read(request.Body))
			{
				if (field.Number == 2)
				{
					itemId = Encoding.UTF8.GetString(field.Bytes);
				}
				else if (field.Number == 3)
				{
					transactionId = Encoding.UTF8.GetString(field.Bytes);
				}
			}

			lock (m_Lock)
			{
				byte[] earlier;
				if (!string.IsNullOrEmpty(transactionId) && WalletOf(user.Id).Transactions.TryGetValue(transactionId, out earlier))
				{
					answer = earlier;
					return 200;
				}
			}

			JObject entry = spend ? FindConfigEntry("purchaseProducts", "id", itemId) : FindConfigEntry("rewardItems", "itemId", itemId);
			if (entry == null)
			{
				return spend
					? Refuse(kInvalidTransactionRequest, "Unknown product " + itemId, null, ref answer, ref contentType)
					: Refuse(kUserIneligibleForAward, "Unknown award " + itemId, null, ref answer, ref contentType);
			}

			lock (m_Lock)
			{
				Wallet wallet = WalletOf(user.Id);
				long change;
				if (spend)
				{
					long cost = entry["cost"] == null ? 0 : (long)entry["cost"];
					if (wallet.Balance < cost)
					{
						JObject shortage = new JObject { { "currencyAmountShortage", cost - wallet.Balance } };
						return Refuse(kInsufficientBalance, "Insufficient balance", shortage, ref answer, ref contentType);
					}
					change = -cost;
				}
				else
				{
					change = entry["quantity"] == null ? 0 : (long)entry["quantity"];
				}
				wallet.Balance += change;
				answer = TransactionResponse(wallet.Balance, change, 0, spend ? 0 : change);
				if (!string.IsNullOrEmpty(transactionId))
				{
					wallet.Transactions[transactionId] = answer;
				}
			}
			return 200;
		}

		private Wallet WalletOf(string userId)
		{
			Wallet wallet;
			if (!m_Wallets.TryGetValue(userId, out wallet))
			{
				JObject config = AppConfig();
				wallet = new Wallet();
				wallet.Balance = config != null && config["seededCurrency"] != null ? (long)config["seededCurrency"] : 0;
				m_Wallets[userId] = wallet;
			}
			return wallet;
		}

		private JObject AppConfig()
		{
			try
			{
				return JObject.Parse(AppConfigJson ?? "{}");
			}
			catch (Exception)
			{
				return null;
			}
		}

		// The entry of the app config's list whose key field has the value, or null.
		private JObject FindConfigEntry(string list, string key, string value)
		{
			JObject config = AppConfig();
			JArray entries = config == null ? null : config[list] as JArray;
			if (entries == null || string.IsNullOrEmpty(value))
			{
				return null;
			}
			foreach (JToken entry in entries)
			{
				JObject item = entry as JObject;
				if (item != null && (string)item[key] == value)
				{
					return item;
				}
			}
			return null;
		}

		private static int Refuse(int code, string message, JObject optionalParams, ref byte[] answer, ref string contentType)
		{
			JObject error = new JObject
			{
				{ "code", code },
				{ "message", message },
				{ "description", message },
				{ "exceptionDetails", string.Empty },
			};
			if (optionalParams != null)
			{
				error["optionalParams"] = optionalParams;
			}
			contentType = "application/json";
			answer = Encoding.UTF8.GetBytes(new JObject { { "error", error } }.ToString());
			return 400;
		}

		private static byte[] TransactionResponse(long balance, long change, long trueChange, long grindChange)
		{
			MemoryStream response = new MemoryStream();
			Proto.WriteVarintField(response, 1, (ulong)balance);
			Proto.WriteVarintField(response, 2, (ulong)change);
			Proto.WriteVarintField(response, 3, (ulong)trueChange);
			Proto.WriteVarintField(response, 4, (ulong)grindChange);
			return response.ToArray();
		}
	}
}

using System;
using com.ea.pets.model.proto;
using leash.core.logging;
using leash.core.network;
using Serializer = com.ea.pets.model.Serializer;

namespace leash.core.wallet
{
	/// <summary>
	/// Fetches the player's coin balance from the game server (GET kBalanceEndpoint, answered with a
	/// TransactionResponse whose Balance is the balance) and sets it in the LocalWallet. The callback, when given,
	/// learns on the main thread whether the balance came; without a session the fetch fails at once.
	/// </summary>
	public class WalletBalanceService : Singleton<WalletBalanceService>
	{
		public const string kBalanceEndpoint = "/rest/wallet/balance";

		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Service, "WalletBalanceService");

		private readonly Serializer m_Serializer = new Serializer();

		public void GetBalance(Action<bool> onComplete = null)
		{
			UserSession session = Authentication.Session;
			if (session == null)
			{
				s_Log.Warning("GetBalance", "No session: the balance cannot be fetched");
				Complete(onComplete, false);
				return;
			}

			new HTTPRequest(GAEHelper.Instance.CreateUri(kBalanceEndpoint))
				.WithGetMethod()
				.WithUser(session.UserID)
				.WithSessionKey(session.SessionID)
				.WithHeader("X-AppEngine-Country", "US")
				.WithTimeout(60.0f)
				.WithCallback(response => OnResponse(response, onComplete))
				.Send();
		}

		private void OnResponse(HTTPResponse response, Action<bool> onComplete)
		{
			if (!response.IsSuccess || response.Bytes == null)
			{
				s_Log.Warning("OnResponse", "Fetching the balance failed: {0} {1}", response.StatusCode, response.Error);
				Samite.DispatchToMainThread(() => Complete(onComplete, false));
				return;
			}

			TransactionResponse balance;
			try
			{
				balance = (TransactionResponse)m_Serializer.Deserialize(new System.IO.MemoryStream(response.Bytes, false), null, typeof(TransactionResponse));
			}
			catch (Exception e)
			{
				s_Log.Warning("OnResponse", "The balance answer is not a TransactionResponse: {0}", e.Message);
				Samite.DispatchToMainThread(() => Complete(onComplete, false));
				return;
			}

			Samite.DispatchToMainThread(() =>
			{
				s_Log.Info("OnResponse", "Balance: {0}", balance.Balance);
				LocalWallet.SetBalance(Convert.ToInt32(balance.Balance));
				Complete(onComplete, true);
			});
		}

		private static void Complete(Action<bool> onComplete, bool bSuccess)
		{
			if (onComplete != null)
			{
				onComplete(bSuccess);
			}
		}
	}
}

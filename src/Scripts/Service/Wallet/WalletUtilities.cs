using leash.core.logging;

/// <summary>
/// Debug actions on the player's coins (the debug menu's IAP items and UIGlobal's "debugaddcoins"): clear them,
/// award kDebugAwardAmount, log whether the player is a spender. They change the local wallet only.
/// The int argument is the debug menu's and is not used.
/// </summary>
public static class WalletUtilities
{
	public const int kDebugAwardAmount = 1000;

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Service, "WalletUtilities");

	public static void DebugClearCurrency(int unused)
	{
		LocalWallet.SetBalance(0);
		s_Log.Info("DebugClearCurrency", "Coins cleared");
	}

	public static void DebugAwardCurrency(int unused)
	{
		LocalWallet.ModifyBalance(kDebugAwardAmount);
		s_Log.Info("DebugAwardCurrency", "{0} coins awarded, balance {1}", kDebugAwardAmount, LocalWallet.GetBalance());
	}

	public static void LogSpenderStatus(int unused)
	{
		s_Log.Info("LogSpenderStatus", "Spender: {0}", zFriendFlixUser.isSpender());
	}
}

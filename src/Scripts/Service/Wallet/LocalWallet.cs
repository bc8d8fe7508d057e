/*
 * Reads and changes the player's coin balance, stored as the integer "CoinsEarned" in the
 * LocalAndServer user store. SetBalance overwrites it, and ModifyBalance adds a signed change to
 * the current value. Both then call zFriendFlixUser.onCoinsAdded with a fixed item name, quantity
 * 1, no grind change and raiseEvent false, and raise UserProgressUpdatedEvent.
 */
using leash.game.progress;
using leash.game.usermanager;

public static class LocalWallet
{
	public static int GetBalance()
    {
		// Returns 0 when no balance has been stored.
		return zCurrentUser.instance.getInt("CoinsEarned", 0, UserDataStore.LocalAndServer);
    }

    public static void SetBalance(int newBalance)
    {
        SetLocalCurrency(newBalance);
    }

    public static void ModifyBalance(int balanceChange)
    {
        ModifyLocalCurrency(balanceChange);
    }

	static void ModifyLocalCurrency(int balanceChange)
	{
        ICurrentUser user = zCurrentUser.instance;
        int balance = user.getInt("CoinsEarned", 0, UserDataStore.LocalAndServer);

        // Example: a balance of 120 and a change of -30 store 90. No lower bound is applied, so
        // the balance can go negative.
        int adjustedBalance = balance + balanceChange;
        user.setInt("CoinsEarned", adjustedBalance, UserDataStore.LocalAndServer);

		OnCurrencyModified(balanceChange);
	}

	static void SetLocalCurrency(int newBalance)
	{
		zCurrentUser.instance.setInt("CoinsEarned", newBalance, UserDataStore.LocalAndServer);
        OnCurrencySet(newBalance);
	}

	static void OnCurrencyModified(int balanceChange)
    {
        const string tempItemName = "ItemName";
        const int tempItemQuantity = 1;
        int tempBalanceChange = balanceChange;
        int tempGrindDelta = 0;
        bool tempRaiseEvent = false;
        float tempUIEventDelay = 0.0f;

        zFriendFlixUser.onCoinsAdded(tempItemName, tempItemQuantity, tempBalanceChange, tempGrindDelta, tempRaiseEvent, tempUIEventDelay);
       
        ZEventSystem.Raise(new UserProgressUpdatedEvent());
    }

    static void OnCurrencySet(int newBalance)
    {
        const string tempItemName = "ItemName";
        const int tempItemQuantity = 1;
        // A set reports a change of 0, since the difference from the old balance is never
        // computed.
        int tempBalanceChange = 0;
        int tempGrindDelta = 0;
        bool tempRaiseEvent = false;
        float tempUIEventDelay = 0.0f;

        zFriendFlixUser.onCoinsAdded(tempItemName, tempItemQuantity, tempBalanceChange, tempGrindDelta, tempRaiseEvent, tempUIEventDelay);
        
        ZEventSystem.Raise(new UserProgressUpdatedEvent());
    }
}

/// <summary>
/// Holds an Apple purchase's transaction id, receipt and product id as an IMtxReceipt.
/// </summary>
public class AppleReceipt : IMtxReceipt
{
	public string TransactionId { get; set; }
    public string Receipt { get; set; }
    public string ProductId { get; set; }
}

using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using leash.game.analytics;
using leash.game.powerups;
using leash.game.progress;

/// <summary>
/// The player's stock of one powerup (the powerup at PowerupIndex in the Powerups definitions):
/// how many are available, whether its first-time unlock (FTUE) has been done, and the coin cents
/// paid for the bought ones not yet used. A powerup is unlocked once the player reaches its unlock level.
/// Every change goes through sendEvent, which updates the owning PowerupInventoryEvent.
/// </summary>
public class PowerupInventoryItem
{
	public enum eActions
	{
		use,
		buy,
		gift,
		unlock
	}

	private const string kCountKey = "count";
	private const string kFTUEDoneKey = "ftueDone";
	private const string kBoughtCountKey = "boughtCount";
	private const string kBoughtCentsKey = "boughtCents";

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "PowerupInventoryItem");

	private readonly PowerupInventoryEvent m_Inventory;

	private int m_nCount;
	private bool m_bFTUEDone;
	private int m_nBoughtCount;
	private int m_nBoughtCents;

	public PowerupInventoryItem(PowerupInventoryEvent inventory, int nPowerupIndex)
	{
		m_Inventory = inventory;
		PowerupIndex = nPowerupIndex;
	}

	#region Properties

	public int PowerupIndex { get; private set; }

	public Powerup getPowerup
	{
		get
		{
			IPowerupDefinitionManager definitions = SubsystemContainerSingleton<GameSystems>.Get<IPowerupDefinitionManager>();
			if (definitions == null || definitions.PowerupsDB == null || definitions.PowerupsDB.m_Powerups == null)
			{
				return null;
			}

			List<Powerup> powerups = definitions.PowerupsDB.m_Powerups;
			return (PowerupIndex >= 0 && PowerupIndex < powerups.Count) ? powerups[PowerupIndex] : null;
		}
	}

	public string getID
	{
		get
		{
			Powerup powerup = getPowerup;
			return (powerup != null) ? powerup.m_DisplayName : string.Empty;
		}
	}

	public int available
	{
		get { return m_nCount; }
	}

	/// <summary>
	/// The player has reached the powerup's unlock level.
	/// </summary>
	public bool unlocked
	{
		get
		{
			Powerup powerup = getPowerup;
			IPlayerProgress progress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			if (powerup == null || progress == null)
			{
				return false;
			}

			LevelRuntime furthestLevel = progress.GetFurthestUnlockedLevel();
			return furthestLevel != null && (furthestLevel.OverallLevelIndex + 1) >= powerup.findUnlockLevel;
		}
	}

	/// <summary>
	/// The powerup can be placed: it is unlocked (or its FTUE has unlocked it) and one is available.
	/// </summary>
	public bool enabled
	{
		get { return (unlocked || m_bFTUEDone) && m_nCount > 0; }
	}

	public bool canUse
	{
		get { return unlocked && m_nCount > 0; }
	}

	public bool canBuy
	{
		get
		{
			Powerup powerup = getPowerup;
			return powerup != null && powerup.m_Purchaseable && unlocked && m_nCount == 0;
		}
	}

	/// <summary>
	/// The coin product that buys this powerup, if the catalog has it.
	/// </summary>
	public CoinPurchaseProduct product
	{
		get
		{
			Powerup powerup = getPowerup;
			if (powerup == null || CoinPurchaseProducts.instance == null)
			{
				return null;
			}
			return CoinPurchaseProducts.instance.getProduct(powerup.m_CoinProductID);
		}
	}

	public int coinValuePerUse
	{
		get
		{
			CoinPurchaseProduct coinProduct = product;
			return (coinProduct != null && coinProduct.Quantity > 0) ? coinProduct.Cost / coinProduct.Quantity : 0;
		}
	}

	/// <summary>
	/// The level being played is the powerup's unlock level.
	/// </summary>
	public bool FTUEIsUnlockLevel
	{
		get
		{
			Powerup powerup = getPowerup;
			IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
			if (powerup == null || gameManager == null || gameManager.SelectedLevelRuntime == null)
			{
				return false;
			}
			return (gameManager.SelectedLevelRuntime.OverallLevelIndex + 1) == powerup.findUnlockLevel;
		}
	}

	public bool FTUEUnlockable
	{
		get { return !m_bFTUEDone && FTUEIsUnlockLevel; }
	}

	#endregion

	#region Actions

	/// <summary>
	/// Finishes the powerup's first-time unlock: awards its unlock count, once.
	/// </summary>
	public void FTUEunlock()
	{
		if (m_bFTUEDone)
		{
			return;
		}

		m_bFTUEDone = true;
		Powerup powerup = getPowerup;
		int nAward = (powerup != null) ? powerup.GetUnlockCount() : 0;
		sendEvent(eActions.unlock, nAward);
		PostAnalyticsUpdate(nAward);
	}

	/// <summary>
	/// Ends the powerup's first-time use: it is not offered as a first-time unlock again.
	/// </summary>
	public void FTUEexpend()
	{
		if (m_bFTUEDone)
		{
			return;
		}

		m_bFTUEDone = true;
		sendEvent(eActions.unlock, 0);
	}

	/// <summary>
	/// Uses one. Returns the cents paid for it when it was one of the bought ones, else 0.
	/// </summary>
	public int expend()
	{
		if (m_nCount <= 0)
		{
			s_Log.Warning("expend", "No {0} left to use", getID);
			return 0;
		}

		int nCents = 0;
		if (m_nBoughtCount > 0)
		{
			nCents = m_nBoughtCents / m_nBoughtCount;
			m_nBoughtCount--;
			m_nBoughtCents -= nCents;
		}

		sendEvent(eActions.use, 1);
		PostAnalyticsUpdate(-1);
		return nCents;
	}

	/// <summary>
	/// Adds the quantity of the powerup's coin product; unless free, its cents count as paid.
	/// </summary>
	public void buy(bool bFree, int nTotalPurchaseCents)
	{
		CoinPurchaseProduct coinProduct = product;
		int nQuantity = (coinProduct != null) ? Math.Max(1, coinProduct.Quantity) : 1;

		if (!bFree)
		{
			m_nBoughtCount += nQuantity;
			m_nBoughtCents += nTotalPurchaseCents;
		}

		sendEvent(eActions.buy, nQuantity);
		PostAnalyticsUpdate(nQuantity);
	}

	public void gifted(int nQuantity, string sSource)
	{
		s_Log.Info("gifted", "{0} x{1} from {2}", getID, nQuantity, sSource);
		sendEvent(eActions.gift, nQuantity);
		PostAnalyticsUpdate(nQuantity);
	}

	public void sendEvent(eActions eAction, int nQuantity)
	{
		switch (eAction)
		{
			case eActions.use:
				m_nCount = Math.Max(0, m_nCount - nQuantity);
				break;
			case eActions.buy:
			case eActions.gift:
			case eActions.unlock:
				m_nCount += nQuantity;
				break;
		}

		m_Inventory.OnItemChanged(this);
	}

	public void PostAnalyticsUpdate(int nDelta)
	{
		if (SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>() != null)
		{
			Analytics.PowerupUpdate(getID, nDelta, m_nCount);
		}
	}

	/// <summary>
	/// Takes the larger stock of this and other (two saves of the same player).
	/// </summary>
	public void Merge(PowerupInventoryItem other)
	{
		m_nCount = Math.Max(m_nCount, other.m_nCount);
		m_bFTUEDone = m_bFTUEDone || other.m_bFTUEDone;
		m_nBoughtCount = Math.Max(m_nBoughtCount, other.m_nBoughtCount);
		m_nBoughtCents = Math.Max(m_nBoughtCents, other.m_nBoughtCents);
	}

	#endregion

	#region Save data

	internal Hashtable ToData()
	{
		Hashtable data = new Hashtable();
		data[kCountKey] = m_nCount;
		data[kFTUEDoneKey] = m_bFTUEDone;
		data[kBoughtCountKey] = m_nBoughtCount;
		data[kBoughtCentsKey] = m_nBoughtCents;
		return data;
	}

	internal void FromData(object oData)
	{
		IDictionary data = oData as IDictionary;
		if (data == null)
		{
			s_Log.Warning("FromData", "Powerup {0}: save data is not a table ({1})", PowerupIndex, oData);
			return;
		}

		m_nCount = ReadInt(data, kCountKey);
		m_bFTUEDone = data.Contains(kFTUEDoneKey) && Convert.ToBoolean(data[kFTUEDoneKey]);
		m_nBoughtCount = ReadInt(data, kBoughtCountKey);
		m_nBoughtCents = ReadInt(data, kBoughtCentsKey);
	}

	private static int ReadInt(IDictionary data, string sKey)
	{
		return (data.Contains(sKey) && data[sKey] != null) ? Convert.ToInt32(data[sKey]) : 0;
	}

	#endregion
}

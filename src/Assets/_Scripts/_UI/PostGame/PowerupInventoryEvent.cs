using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.powerups;
using leash.game.usermanager;

/// <summary>
/// The player's powerup inventory: one PowerupInventoryItem a powerup definition. It is also the event
/// raised whenever an item changes, so that the powerup UI can refresh.
/// It is saved in the player state as JSON: { "powerup index": { item data }, ... }.
/// </summary>
public class PowerupInventoryEvent : ZGameEvent
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "PowerupInventoryEvent");

	private ICurrentUser m_User;
	private UserDataStore m_eUserDataStore;

	public List<PowerupInventoryItem> invList { get; private set; }

	public PowerupInventoryEvent()
	{
		invList = new List<PowerupInventoryItem>();
	}

	/// <summary>
	/// An inventory read from its JSON (as GetInventoryAsJSON writes it), not tied to a user.
	/// </summary>
	public PowerupInventoryEvent(string sData)
		: this()
	{
		Dictionary<string, object> data = NetworkUtility.ConvertJSONToDictionary(sData);
		if (data != null)
		{
			ReadData(data, true);
		}
	}

	/// <summary>
	/// Builds the items of the powerup definitions from the user's saved powerups. Later changes are
	/// written back to the user and saved to eUserDataStore.
	/// </summary>
	public void Load(ICurrentUser user, UserDataStore eUserDataStore)
	{
		m_User = null;
		m_eUserDataStore = eUserDataStore;

		invList.Clear();
		IPowerupDefinitionManager definitions = SubsystemContainerSingleton<GameSystems>.Get<IPowerupDefinitionManager>();
		int nDefinitions = (definitions != null && definitions.PowerupsDB != null && definitions.PowerupsDB.m_Powerups != null) ? definitions.PowerupsDB.m_Powerups.Count : 0;
		for (int i = 0; i < nDefinitions; i++)
		{
			invList.Add(new PowerupInventoryItem(this, i));
		}

		Dictionary<string, object> data = (user != null) ? user.GetPowerups() : null;
		if (data != null)
		{
			ReadData(data, false);
		}

		m_User = user;
		ZEventSystem.Raise(this);
	}

	public List<PowerupInventoryItem> getInvList(bool bPreGame)
	{
		return invList.FindAll(item => item.getPowerup != null && item.getPowerup.m_PreGame == bPreGame);
	}

	public PowerupInventoryItem getInv(string sID, bool bWarnIfMissing = true)
	{
		PowerupInventoryItem item = invList.Find(inv => inv.getID == sID);
		if (item == null && bWarnIfMissing)
		{
			s_Log.Warning("getInv", "No powerup {0} in the inventory", sID);
		}
		return item;
	}

	public void PostAnalyticsUpdateForAll()
	{
		foreach (PowerupInventoryItem item in invList)
		{
			item.PostAnalyticsUpdate(0);
		}
	}

	public string GetInventoryAsJSON()
	{
		return zUser.toJSON(ToData());
	}

	internal void OnItemChanged(PowerupInventoryItem item)
	{
		if (m_User != null)
		{
			m_User.SetPowerups(ToData());
			m_User.save(m_eUserDataStore, "Powerup inventory changed");
		}

		ZEventSystem.Raise(this);
	}

	private Dictionary<string, object> ToData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (PowerupInventoryItem item in invList)
		{
			data[item.PowerupIndex.ToString()] = item.ToData();
		}
		return data;
	}

	private void ReadData(Dictionary<string, object> data, bool bAddMissingItems)
	{
		foreach (KeyValuePair<string, object> pair in data)
		{
			int nIndex;
			if (!int.TryParse(pair.Key, out nIndex))
			{
				s_Log.Warning("ReadData", "Skipping powerup entry {0}: not a powerup index", pair.Key);
				continue;
			}

			PowerupInventoryItem item = invList.Find(inv => inv.PowerupIndex == nIndex);
			if (item == null)
			{
				if (!bAddMissingItems)
				{
					s_Log.Warning("ReadData", "Skipping powerup entry {0}: no such powerup", nIndex);
					continue;
				}

				item = new PowerupInventoryItem(this, nIndex);
				invList.Add(item);
			}

			item.FromData(pair.Value);
		}
	}
}

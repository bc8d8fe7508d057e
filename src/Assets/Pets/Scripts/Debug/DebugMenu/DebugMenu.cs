using System.Collections.Generic;
using leash.core.debug;
using leash.core.logging;

/// <summary>
/// The static registry of the debug menu's items, by path ("Folder/Sub Folder/Name").
/// The values live in ZUserKeys under "DebugMenu/" + path (see DebugMenuItem); a Get of an item
/// that is not registered answers the given default.
/// </summary>
public static class DebugMenu
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Util, "DebugMenu");

	private static Dictionary<string, DebugMenuItem> s_Items = new Dictionary<string, DebugMenuItem>();

	#region Add

	public static void AddAction(string sKey, DebugMenuDelegate<int> action)
	{
		AddAction<int>(sKey, action);
	}

	/// <summary>
	/// An action item; pressing it calls action with 0 (see DebugMenuItem.UpdateActionValue).
	/// </summary>
	public static void AddAction<T>(string sKey, DebugMenuDelegate<T> action)
	{
		DebugMenuItem item = new DebugMenuItem(sKey);
		item.ValueType = DebugMenuItem.Type.Action;
		item.m_UpdateCallback = action;
		Register(item);
	}

	public static void AddBool(string sKey, bool bDefaultValue, DebugMenuDelegate<bool> valueUpdatedCallback = null, bool bKeepExistingValue = false)
	{
		DebugMenuItem item = new DebugMenuItem(sKey, bDefaultValue, bKeepExistingValue);
		item.ValueType = DebugMenuItem.Type.Bool;
		item.m_UpdateCallback = valueUpdatedCallback;
		Register(item);
		item.UpdateBoolValue(item.GetBool(), true);	// the caller's copy of the value starts as the item's
	}

	public static void AddInt(string sKey, int nDefaultValue, int nMinValue, int nMaxValue, DebugMenuDelegate<int> valueUpdatedCallback = null, bool bKeepExistingValue = false)
	{
		DebugMenuItem item = new DebugMenuItem(sKey, nDefaultValue, bKeepExistingValue);
		item.ValueType = DebugMenuItem.Type.Int;
		item.MinIntValue = nMinValue;
		item.MaxIntValue = nMaxValue;
		item.m_UpdateCallback = valueUpdatedCallback;
		Register(item);
	}

	public static void AddFloat(string sKey, float fDefaultValue, float fMinValue, float fMaxValue, DebugMenuDelegate<float> valueUpdatedCallback = null, bool bKeepExistingValue = false)
	{
		DebugMenuItem item = new DebugMenuItem(sKey, fDefaultValue, bKeepExistingValue);
		item.ValueType = DebugMenuItem.Type.Float;
		item.MinFloatValue = fMinValue;
		item.MaxFloatValue = fMaxValue;
		item.m_UpdateCallback = valueUpdatedCallback;
		Register(item);
	}

	public static void AddString(string sKey, string sDefaultValue, DebugMenuDelegate<string> valueUpdatedCallback = null, bool bKeepExistingValue = false)
	{
		DebugMenuItem item = new DebugMenuItem(sKey, sDefaultValue, bKeepExistingValue);
		item.ValueType = DebugMenuItem.Type.String;
		item.m_UpdateCallback = valueUpdatedCallback;
		Register(item);
	}

	#endregion

	#region Get

	public static bool GetBool(string sKey, bool bDefaultValue = false)
	{
		DebugMenuItem item = Find(sKey, DebugMenuItem.Type.Bool);
		return (item != null) ? item.GetBool() : bDefaultValue;
	}

	public static int GetInt(string sKey, int nDefaultValue = 0)
	{
		DebugMenuItem item = Find(sKey, DebugMenuItem.Type.Int);
		return (item != null) ? item.GetInt() : nDefaultValue;
	}

	public static float GetFloat(string sKey, float fDefaultValue = 0f)
	{
		DebugMenuItem item = Find(sKey, DebugMenuItem.Type.Float);
		return (item != null) ? item.GetFloat() : fDefaultValue;
	}

	public static string GetString(string sKey, string sDefaultValue = "")
	{
		DebugMenuItem item = Find(sKey, DebugMenuItem.Type.String);
		return (item != null) ? item.GetString() : sDefaultValue;
	}

	/// <summary>
	/// The items directly in sDirectory ("" is the root), and the names of its sub directories.
	/// </summary>
	public static void GetDebugMenuItems(string sDirectory, ref List<DebugMenuItem> items, ref Dictionary<string, string> subDirectories)
	{
		string sPrefix = string.IsNullOrEmpty(sDirectory) ? string.Empty : sDirectory + "/";

		foreach (DebugMenuItem item in s_Items.Values)
		{
			if (!item.Key.StartsWith(sPrefix))
			{
				continue;
			}

			string sRest = item.Key.Substring(sPrefix.Length);
			int nSlash = sRest.IndexOf('/');
			if (nSlash < 0)
			{
				items.Add(item);
			}
			else
			{
				string sSubDirectory = sRest.Substring(0, nSlash);
				subDirectories[sSubDirectory] = sSubDirectory;
			}
		}
	}

	#endregion

	#region Remove

	public static void RemoveStartsWith(string sKeyStart)
	{
		List<string> removed = new List<string>();
		foreach (KeyValuePair<string, DebugMenuItem> pair in s_Items)
		{
			if (pair.Key.StartsWith(sKeyStart))
			{
				removed.Add(pair.Key);
			}
		}

		foreach (string sKey in removed)
		{
			s_Items[sKey].RemoveKey(sKey);
			s_Items.Remove(sKey);
		}

		if (removed.Count > 0)
		{
			ZEventSystem.Raise(new DebugMenuRefreshEvent());
		}
	}

	public static void Shutdown()
	{
		s_Items.Clear();
	}

	#endregion

	#region Private

	private static void Register(DebugMenuItem item)
	{
		s_Items[item.Key] = item;
		ZEventSystem.Raise(new DebugMenuRefreshEvent());
	}

	private static DebugMenuItem Find(string sKey, DebugMenuItem.Type eType)
	{
		DebugMenuItem item;
		if (sKey == null || !s_Items.TryGetValue(sKey, out item))
		{
			return null;
		}

		if (item.ValueType != eType)
		{
			s_Log.Warning("Find", "Debug menu item {0} is a {1}, not a {2}", sKey, item.ValueType, eType);
			return null;
		}
		return item;
	}

	#endregion
}

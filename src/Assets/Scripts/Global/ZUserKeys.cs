/*
 * Keeps a name-checked key/value store of user settings in memory and tracks whether it has
 * changed since the last flush. InitSingleton fills a registry of allowed key names from the
 * public fields of UserGameKeys.LocalKeys and LocServKeys through reflection, and every typed
 * getter or setter checks the registry before it touches the value table. Writes go through the
 * private indexer, which sets the dirty flag only when a stored value really changes, so Save can
 * skip the flush when nothing changed. Date strings are parsed once and then held in a separate
 * static cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ProtoBuf;
using com.ea.pets.model;
using com.ea.pets.model.decoration;
using com.ea.pets.model.modes;
using com.ea.pets.model.nonreward;
using com.ea.pets.model.reward;
using com.ea.pets.model.serialization;
using com.ea.pets.model.user;
using com.ea.pets.util;
using com.ea.pets.addressables;
using PetRescue.POJO;
using PetRescue.POJO.Serializer;
using WelmeRa;
using leash.core.logging;
using leash.core.time;


public class ZUserKeys : Singleton<ZUserKeys>
{
	/// <summary>
	/// Category of a registered key; eNoKey is returned for names that are neither registered nor
	/// carry a known prefix.
	/// </summary>
	public enum EKeyCategory
	{
		eNoKey,
		eLocalOnlyKey,
		eUserProgressKey,
		eUserSocialKey,
		eCustomKey,
		eDbgMenuKey
	};
	
	/// <summary>
	/// Indexed by EKeyCategory order; only the DebugMenu/ and CustomdKey/ entries are read here, by
	/// GetKeyCategory.
	/// </summary>
	static private string[] ms_sKeyNamePrefix =
	{
		"NONE/",
		"LocalSave/",
		"zCurrentUser/",
		"zSocialUser/",
		"CustomdKey/",
		"DebugMenu/",
	};

	/// <summary>
	/// Counts every Save call, and the one below counts the calls that returned early because
	/// nothing was dirty.
	/// </summary>
	private static int ms_nNumSaveInqueries = 0;
	private static int ms_nNumSaveInqueriesSavedByClean = 0;

	protected override void InitSingleton()
	{
        base.InitSingleton();
        m_KeyCheckTable = new Hashtable();

        // Only the field names are registered, not the fields' values, so a key string must equal
        // the field's identifier.
        FieldInfo[] LocalKeysField = typeof(UserGameKeys.LocalKeys).GetFields();
        foreach (FieldInfo key in LocalKeysField)
        {
            AddKeyToKeyCheckTable(key.Name, EKeyCategory.eLocalOnlyKey);
        }

        FieldInfo[] LocServKeysField = typeof(UserGameKeys.LocServKeys).GetFields();
        foreach (FieldInfo key in LocServKeysField)
        {
            AddKeyToKeyCheckTable(key.Name, EKeyCategory.eUserProgressKey);
        }

		// Holds the actual stored values, while m_KeyCheckTable only says which names are allowed.
		m_KeyTable = new Hashtable();
	}

	static public void AddCustomKey( string sKeyName )
	{
		if ( Singleton<ZUserKeys>.Instance.m_KeyCheckTable.ContainsKey( sKeyName ) )
		{
			s_Log.Error( "AddCustomKey", "Custom Key {0} already exists in ZUserKeys.", sKeyName );
			return;
		}
		// A duplicate name is logged and left with its first category.
		Singleton<ZUserKeys>.Instance.AddKeyToKeyCheckTable( sKeyName, EKeyCategory.eCustomKey );
	}

	static public bool AddDebugKey( string sKeyName )
	{
		if ( Singleton<ZUserKeys>.Instance.m_KeyCheckTable.ContainsKey( sKeyName ) )
		{
			s_Log.Error( "AddDebugKey", "Custom Key {0} already exists in ZUserKeys.", sKeyName );
			return false ;
		}
		Singleton<ZUserKeys>.Instance.AddKeyToKeyCheckTable( sKeyName, EKeyCategory.eDbgMenuKey );
		return true ;
	}

	/// <summary>
	/// Hashtable.Add throws on a duplicate key, so the check in this method turns a repeated
	/// registration into a logged no-op.
	/// </summary>
	private void AddKeyToKeyCheckTable( string sKeyName, EKeyCategory eCat )
	{
		if ( m_KeyCheckTable.ContainsKey( sKeyName ) )
		{
			s_Log.Error( "AddKeyToKeyCheckTable", "Key {0} already Exists...", sKeyName );
			return;
		}

		m_KeyCheckTable.Add( sKeyName, eCat );
	}

	static public EKeyCategory GetKeyCategory( string sKeyName )
	{

		if ( !Singleton<ZUserKeys>.Instance.m_KeyCheckTable.ContainsKey( sKeyName ) )
		{
			// An unregistered name still gets a category when it starts with "DebugMenu/" or
			// "CustomdKey/", but IsKeyValid will still reject it.
			if ( sKeyName.StartsWith( ms_sKeyNamePrefix[5] ) )
			{
				return EKeyCategory.eDbgMenuKey;
			}
			if ( sKeyName.StartsWith( ms_sKeyNamePrefix[4] ) )
			{
				return EKeyCategory.eCustomKey;
			}
			s_Log.Error( "GetKeyCategory", "Key {0} DOESN'T EXIST...", sKeyName );
			return EKeyCategory.eNoKey;
		}

		return (EKeyCategory) Singleton<ZUserKeys>.Instance.m_KeyCheckTable[ sKeyName ];
	}

	static public bool HasKey( string sKeyname )
	{
	    s_Log.Assert(Singleton<ZUserKeys>.Instance != null && Singleton<ZUserKeys>.Instance.m_KeyTable != null, "HasKey", "Calling this before instance is created!");

		// True only when the name is registered and a value has been stored for it.
		if ( !IsKeyValid( sKeyname )) 
			return false;
	    return Singleton<ZUserKeys>.Instance.m_KeyTable != null && Singleton<ZUserKeys>.Instance.m_KeyTable.ContainsKey( sKeyname );
	}

    static public Hashtable GetHashtable()
    {
        // Returns the live value table itself, so callers' changes skip the dirty flag.
        return Singleton<ZUserKeys>.Instance.m_KeyTable;
    }

	/// <summary>
	/// For Logging Free since it spams the logs so much
	/// </summary>
	static public bool IsKeyValid( string sKeyname ,bool suppressLogging = false)
	{
		// Fails for a null name, a missing instance or an unregistered name.
		if ( sKeyname == null || Singleton<ZUserKeys>.Instance == null || !Singleton<ZUserKeys>.Instance.m_KeyCheckTable.ContainsKey( sKeyname ))
		{
			if(!suppressLogging)
			  s_Log.Error( "IsKeyValid", "Trying to access in key that is not supported: " + sKeyname);

			return false ;
		}

		return true; 
	}

	private bool m_IsKeyTableDirty ;
    private bool Dirty
    {
        get { return m_IsKeyTableDirty; }
        set { m_IsKeyTableDirty = value; }
    }

    private Hashtable m_KeyCheckTable;

    private Hashtable m_KeyTable;


    private object this[string keyname]
    {
        get
        {
            return m_KeyTable[keyname];
        }
        set
        {
            // Hashtable returns null for a missing key, so assigning null to an absent key counts
            // as unchanged and stores nothing.
            object currentValue = m_KeyTable[keyname];
            if (object.Equals(value, currentValue))
            {
                return;
            }

            m_KeyTable[keyname] = value;
            Dirty = true;
        }
    }

	static public void SetString( string sKeyname, string sValue )
	{
		SetValue( sKeyname, sValue );
	}

	static public string GetString( string sKeyname, string sDefaultValue )
	{
        return GetValue(sKeyname, sDefaultValue);
	}

	static public void SetBool( string sKeyname, bool bValue )
	{
		SetValue( sKeyname, bValue );
	}

	static public bool GetBool( string sKeyname, bool bDefaultValue )
	{
        return GetValue(sKeyname, bDefaultValue);
	}

	static public void SetInt( string sKeyname, int nValue )
	{
		SetValue( sKeyname, nValue );
	}

	static public int GetInt( string sKeyname, int nDefaultValue )
	{
		return GetValue(sKeyname, nDefaultValue);
	}

	/// <summary>
	/// Returns nValue untouched for an unregistered key. With 5 stored, AddInt(k, 3) stores 8 and
	/// returns 8; with nothing stored yet it stores 3.
	/// </summary>
	static public int AddInt( string sKeyname, int nValue )
	{
		if ( !IsKeyValid( sKeyname ) )
			return nValue ;
		
		if ( HasKey( sKeyname ) )
			nValue += (int) Singleton<ZUserKeys>.Instance.m_KeyTable[ sKeyname ];

		Singleton<ZUserKeys>.Instance[ sKeyname ] = nValue;
		return nValue ;
	}

	static public void SetFloat( string sKeyname, float fValue )
	{
		SetValue( sKeyname, fValue );
	}

	static public float GetFloat( string sKeyname, float fDefaultValue )
	{
		return GetValue ( sKeyname, fDefaultValue );
	}
	
	static public object GetObject( string sKeyname, object defaultValue)
	{
        return GetValue(sKeyname, defaultValue);
	}
	
	static public void SetObject( string sKeyname, object value )
	{
		SetValue (sKeyname, value);
	}

    /// <summary>
    /// Shared by both GetDate overloads and SetDate, so a cached DateTime is used regardless of the
    /// format passed later.
    /// </summary>
    static private Dictionary<string, DateTime> s_CachedDateTime = new Dictionary<string, DateTime>();

    static public void SetDate(string sKey, DateTime time, string sFormat)
    {
        s_CachedDateTime[sKey] = time;
        SetValue<string>(sKey, time.ToString(sFormat));
    }

    static public void ClearDate(string sKey)
    {
        s_CachedDateTime.Remove(sKey);
        // Empty string makes GetDate fall back to its default on the next read.
        SetValue<string>(sKey, string.Empty);
    }
	
	static public void SetValue<T>(string key, T value )
	{
        if (!IsKeyValid(key))
        {
	        s_Log.Warning("SetValue", "Key {0} is not valid", key);
		    return;
		}

        // These lists are stored as a JSON string, so reading them back yields that string rather
        // than a list.
        if (value is ArrayList || value is List<object>)
	    {
	        string sJsonText = ZMiniJSON.Encode(value);
            Singleton<ZUserKeys>.Instance[key] = sJsonText;
	        return;
	    }
		
		Singleton<ZUserKeys>.Instance[key] = value;
	}
	
	static public T GetValue<T>(string key, T defaultValue)
	{
        // A missing key is filled with the default, so the default becomes the stored value and
        // marks the table dirty unless it is null.
        if (!HasKey(key))
        {
            Singleton<ZUserKeys>.Instance[key] = defaultValue;
            return defaultValue;
        }
		
		object value = Singleton<ZUserKeys>.Instance[key];
		if (value == null)
			return defaultValue;
		
		T tValue;
        try
        {
            // Unboxing needs the exact stored type: after SetInt(k, 3), GetFloat(k, 1f) throws
            // here and returns 1f with a warning.
            tValue = (T)value;
        }
        catch (InvalidCastException)
        {
            s_Log.Warning("GetValue", "Cannot get value of key {0} as type {1}. The saved value is of the type {2}", key, typeof(T).Name, value.GetType().Name);
            tValue = defaultValue;
        }
		
		return tValue;
	}

    static public DateTime GetDate(string sKey, DateTime defaultValue)
    {
        DateTime time;
        // A failed parse caches the default too, so later calls return it without reading the
        // string again.
        if (!s_CachedDateTime.TryGetValue(sKey, out time))
        {
            string sDate = GetString(sKey, string.Empty);
            if (sDate.Length <= 0 || !TimeUtils.TryParseUTC(sDate, out time))
            {
                time = defaultValue;
            }
            s_CachedDateTime[sKey] = time;
        }
        return time;
    }

    /// <summary>
    /// Same as the overload above, but the string must match sFormat exactly.
    /// </summary>
    static public DateTime GetDate(string sKey, string sFormat, DateTime defaultValue)
    {
        DateTime time;
        if (!s_CachedDateTime.TryGetValue(sKey, out time))
        {
            string sDate = GetString(sKey, string.Empty);
            if (sDate.Length <= 0 || !TimeUtils.TryParseExactUTC(sDate, sFormat, out time))
            {
                time = defaultValue;
            }
            s_CachedDateTime[sKey] = time;
        }
        return time;
    }

    static private readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "ZUserKeys");

	static public void Save()
	{
		ms_nNumSaveInqueries++;
		
		if ( !Singleton<ZUserKeys>.Instance.Dirty )
		{
			ms_nNumSaveInqueriesSavedByClean++ ;
			return;
		}

        // Dirty is cleared only after the flush returns, so an exception in Flush leaves the table
        // marked dirty.
        WelmeRa.PlayerPrefs.Instance.Flush(true);

        Singleton<ZUserKeys>.Instance.Dirty = false;
	}

	static public void DeleteKey( string sKeyname )
	{
		if(IsKeyValid(sKeyname))
		{
			Singleton<ZUserKeys>.Instance.m_KeyTable.Remove(sKeyname) ;
			EKeyCategory eCat = (EKeyCategory) Singleton<ZUserKeys>.Instance.m_KeyCheckTable[sKeyname];
			// Built-in keys stay registered after deletion; custom and debug keys lose their
			// registration and must be added again before reuse.
			if (eCat == EKeyCategory.eCustomKey || eCat == EKeyCategory.eDbgMenuKey)
				Singleton<ZUserKeys>.Instance.m_KeyCheckTable.Remove(sKeyname);
			Singleton<ZUserKeys>.Instance.Dirty = true ;
		}
	}

	static public void ResetSaveData()
	{
		// Removes only the values of LocalKeys names; their registrations and the date cache are
		// kept.
		FieldInfo[] LocalKeysField = typeof(UserGameKeys.LocalKeys).GetFields();
		foreach (FieldInfo key in LocalKeysField)
		{
            Singleton<ZUserKeys>.Instance.m_KeyTable.Remove(key.Name);
		}

		Singleton<ZUserKeys>.Instance.Dirty = true ;
	}

	static public void ResetLocServData()
	{
		FieldInfo[] LocServKeysField = typeof(UserGameKeys.LocServKeys).GetFields();
		foreach (FieldInfo key in LocServKeysField)
		{
			Singleton<ZUserKeys>.Instance.m_KeyTable.Remove(key.Name);
		}

		Singleton<ZUserKeys>.Instance.Dirty = true ;
	}

	static public void SetAllKeysFromParseUser(ZParseUser user)
	{
		// Unregistered keys are skipped silently; values are copied as they are, without the JSON
		// encoding SetValue applies to lists.
		foreach (string key in user.Keys)
		{
			if(IsKeyValid(key, true))
			{	
				object val = user.GetObject(key);
				Singleton<ZUserKeys>.Instance[key] = val ;	
			}
		}
	}
}

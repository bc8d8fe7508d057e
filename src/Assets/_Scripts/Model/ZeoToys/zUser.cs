/*
 * Reads and writes per-user values in two stores, chosen by UserDataStore flags: the local
 * ZUserKeys store and a ZParseUser server object. The typed getters and setters all go through
 * GetValue and SetValue, which read the local store first and write to every selected store.
 * Lists, dictionaries and hashtables are stored as JSON, and dates as formatted strings. Local
 * access happens only when the constructor received a storage name. A separate PlayerStateDTO
 * holds structured state behind copy-in/copy-out accessors, and transferData bulk-imports a
 * hashtable into the server store.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;


using leash.core.logging;
using com.ea.pets.model.proto;



/// <summary>
/// Each method tests a single flag bit, so a value that carries both bits selects both stores.
/// </summary>
public static class Extensions
{
    public static bool IsServer(this UserDataStore eDataStore)
    {
        return ((eDataStore & UserDataStore.Server) != 0);
    }

    public static bool IsLocal(this UserDataStore eDataStore)
    {
        return ((eDataStore & UserDataStore.Local) != 0);
    }
}
public class zUser
{
    private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "zUser");

    // Member variables
    protected const string EmptyString = "";

    /// <summary>
    /// This callback is static and shared by all users; while it is null, transferData treats no
    /// key as an integer list.
    /// </summary>
    static zUser.IsDataKeyListInt m_isDataKeyListIntCallback = null;

    public delegate bool IsDataKeyListInt(string sKey);
    public delegate string TransferDataKeyValid(string sKey);

    public static void setDataKeyListIntCheck(zUser.IsDataKeyListInt callback)
    {
        m_isDataKeyListIntCallback = callback;
    }

    /// <summary>
    /// Every instance starts with a fresh server user. When no storage name is given, the prefix
    /// stays null and every local read and write is skipped. For example, "p1" becomes the prefix
    /// "p1/".
    /// </summary>
    public zUser(string sID, string sLocalStorageName = null)
    {
        m_ParseUserLogin = new ZParseUser();

        m_localID = sID;
        forceLocalReadOnly = false;

        if (sLocalStorageName != null)
        {
            // This implies that the user needs to be managed in their own local
            // Scope.
            m_sLocalStorageName = sLocalStorageName + "/";
        }
    }

    /// <summary>
    /// When set, server reads in GetValue, getList, getDate and hasKey are skipped, but writes
    /// still reach the server.
    /// </summary>
    public bool forceLocalReadOnly { get; set; }

    public ZParseUser parseUser
    {
        get { return m_ParseUserLogin; }
        set { m_ParseUserLogin = value; }
    }

    public string localID
    {
        get { return m_localID; }
    }

    /// <summary>
    /// Only the ID is cleared; the stored data and the storage prefix remain.
    /// </summary>
    public void invalidate()
    {
        m_localID = null;
    }

    protected string m_sLocalStorageName;
    private string m_localID;
    protected ZParseUser m_ParseUserLogin;

    /// <summary>
    /// Gets a copy of the pet seen counts.
    /// </summary>
    /// <returns>The pet seen counts.</returns>
    public List<int> GetPetSeenCounts()
    {        
        return GetCopyOfList( m_PlayerState.PetSeenCounts );
    }
    /// <summary>
    /// The DTO keeps its own list object, which is cleared and refilled in place; a null argument
    /// throws after the clear.
    /// </summary>
    public void SetPetSeenCounts(List<int> list)
    {        
        SetDestToSrc( list, m_PlayerState.PetSeenCounts );
    }

    /// <summary>
    /// The caller receives a new list, but it holds the same elements, so adding or removing
    /// entries does not change the state.
    /// </summary>
    public List<PlayerGameLog> GetPlayerGameLog()
    {
        List<PlayerGameLog> list = new List<PlayerGameLog>();
        list.AddRange( m_PlayerState.GameLogs );
        return list;
    }
    public void SetPlayerGameLog(List<PlayerGameLog> list)
    {
        m_PlayerState.GameLogs.Clear();
        m_PlayerState.GameLogs.AddRange( list );
    }

    public Dictionary<string, object> GetPowerups()
    {
        return NetworkUtility.ConvertJSONToDictionary(m_PlayerState.Powerups);
    }

    public string GetSwrveUserId()
    {
        return m_PlayerState.SwrveUserId;
    }

    public void SetSwrveUserId(string value)
    {
        m_PlayerState.SwrveUserId = value;
    }

    /// <summary>
    /// A null dictionary is stored as an empty string rather than as JSON.
    /// </summary>
    public void SetPowerups(Dictionary<string, object> powerups)
    {
        string jsonPowerups = string.Empty;
        if(powerups != null)
        {
            jsonPowerups = zUser.toJSON (powerups);
        }

        m_PlayerState.Powerups = jsonPowerups;
    }

    /// <summary>
    /// A missing list or an index past its end yields 0; for example, with a list of [3,1], level 5
    /// returns 0.
    /// </summary>
    public int GetCumulativeWinsForLevel(int levelIndex)
    {
        List<int> wins = getListInt( "CumulativeLevelWins" );
        return (wins==null || (levelIndex>=wins.Count)) ? 0 : wins[ levelIndex ];
    }
    public int GetCumulativeFailsForLevel(int levelIndex)
    {
        List<int> fails = getListInt( "CumulativeLevelFails" );
        return (fails==null || (levelIndex>=fails.Count)) ? 0 : fails[ levelIndex ];
    }

    /// <summary>
    /// GetPlayerStateDTO hands out this live object, and SetPlayerStateDTO replaces it wholesale.
    /// </summary>
    protected PlayerStateDTO m_PlayerState = new PlayerStateDTO();
    List<int> GetCopyOfList(List<int> list)
    {
        List<int> copy = new List<int>();
        copy.AddRange( list );
        return copy;
    }
    void SetDestToSrc(List<int> src, List<int> dest)
    {
        dest.Clear();
        dest.AddRange( src );
    }

    public PlayerStateDTO GetPlayerStateDTO()
    {
        return m_PlayerState;
    }

    public void SetPlayerStateDTO(PlayerStateDTO data)
    {
        m_PlayerState = data;
    }

    /// <summary>
    /// Dispatch follows the runtime type, checked in order. Convert.ToInt32 rounds a double to the
    /// nearest integer, so 3.7 is stored as 4, and it throws on out-of-range values. Because int
    /// values go through setInt, they can raise the coins event.
    /// </summary>
    public void setObject(string sKey, object obj, UserDataStore eStore = UserDataStore.LocalAndServer)
    {
        // The json encoder decodes number to long and doubles.
        // so need to handle this and store as something else (so PP doesn't complain)
        if (obj is int)
        {
            setInt(sKey, (int) obj, eStore);
        }
        else if (obj is long)
        {
            setInt(sKey, System.Convert.ToInt32 (obj), eStore);
        }
        else if (obj is double)
        {
            setInt(sKey, System.Convert.ToInt32(obj), eStore);     // Interesting way to store doubles but this was existing business logic
            // so not going to touch. 
        }
        else if (obj is string)
        {
            setString(sKey, (string) obj, eStore);
        }
        else if (obj is float)
        {
            setFloat(sKey, (float) obj, eStore);
        }
        else if (obj is bool)
        {
            setBool(sKey, (bool)obj, eStore);
        }
        else
        {
            // DEPENDING on type of serialization object, handle here.
            SetValue<object> (sKey, obj, eStore);
        }
    }

    /// <summary>
    /// Values are read from the original table while a clone is enumerated. Keys with an empty name
    /// are skipped. A string that parses as an int, such as "12", is stored as the int 12, while
    /// "1.5" or "abc" stay strings.
    /// </summary>
    protected void transferData(Hashtable dataHash)
    {
        Hashtable dataHashCopy = (Hashtable)dataHash.Clone();
        foreach (DictionaryEntry entry in dataHashCopy)
        {
            string sKey = entry.Key.ToString();
            if (sKey.Length > 0)
            {
                // The value of an integer-list key must be a JSON array string whose decoded
                // elements are doubles, because the foreach casts each one.
                if (m_isDataKeyListIntCallback != null && m_isDataKeyListIntCallback(sKey))
                {
                    // This value needs to be loaded as a list of integers.
                    string sValue = (string)dataHash[sKey];
                    ArrayList alData = (ArrayList)ZMiniJSON.Decode(sValue);
                    List<int> list = new List<int>();
                    foreach (double value in alData)
                    {
                        list.Add(Convert.ToInt32(value));
                    }
                    // List keys are written to both stores by default, whereas every other key is
                    // written to the server only.
                    setListInt(sKey, list);
                }
                else
                {
                    int parsedValue = 0;
                    bool isInt = false;

                    // Check if we are trying to stuff a string into an int.
                    if (entry.Value is string)
                    {
                        isInt = int.TryParse((string)entry.Value, out parsedValue);
                    }

                    if (isInt)
                    {
                        setObject(sKey, parsedValue, UserDataStore.Server);
                    }
                    else
                    {
                        setObject(sKey, entry.Value, UserDataStore.Server);
                    }

                }
            }
        }
    }
    //***************************************************************************
    // User data key and individual stat management:
    // - Only users who have a valid local ID can have keys managed in device
    // - All user ids have keys on the server.
    //***************************************************************************
    public string getUserDataKey(string sKey)
    {
        return getUserDataKey(m_sLocalStorageName, sKey);
    }

    /// <summary>
    /// A null result means the user has no local scope, and the callers use it as the gate for
    /// local access.
    /// </summary>
    public static string getUserDataKey(string sUser, string sKey)
    {
        return ((sUser != null) ? sUser + sKey : null);
    }

    /// <summary>
    /// The "email" key is read from the Email property and not by key lookup. A failed lookup
    /// returns the default, but an unsupported type logs an error and returns null instead of the
    /// default.
    /// </summary>
    public object ParseGetValue(string statKey, Type oType, object defaultValue)
    {
        if (statKey == "email")
        {
            if (m_ParseUserLogin != null && m_ParseUserLogin.Email != null)
            {
                return m_ParseUserLogin.Email;
            }
            return defaultValue;
        }
        if (m_ParseUserLogin == null)
        {
            return defaultValue;
        }

        if (oType == typeof(int))
        {
            int value = 0;
            if (m_ParseUserLogin.TryGetInt(statKey, out value))
            {
                return value;
            }

            return defaultValue;
        }
        else if (oType == typeof(bool))
        {
            bool bValue = false;
            if (m_ParseUserLogin.TryGetBool(statKey, out bValue))
            {
                return bValue;
            }

            return defaultValue;
        }
        else if (oType == typeof(string))
        {
            string value = null;
            if (m_ParseUserLogin.TryGetString(statKey, out value))
            {
                return value;
            }
            return defaultValue;
        }
        else if (oType == typeof(object))
        {
            object value = null;
            if (m_ParseUserLogin.TryGetObject(statKey, out value))
            {
                return value;
            }
            return defaultValue;
        }
        else if (oType == typeof(List<object>))
        {
            List<object> value = null;
            if (m_ParseUserLogin.TryGetList(statKey, out value))
            {
                return value;
            }
            return defaultValue;
        }
        s_Log.Error("ParseGetValue", "Not implemented: " + oType);
        return null;
    }

    public void ParseSetValue(string statKey, Type oType, object value)
    {
        if (m_ParseUserLogin != null)
        {
            // List<object> values are converted to an ArrayList before Set; all other values pass
            // through unchanged.
            if (value is List<object>)
            {
                List<object> olist = (List<object>)value;
                ArrayList array = new ArrayList(olist);
                m_ParseUserLogin.Set(statKey, array);
            }
            else
            {
                m_ParseUserLogin.Set(statKey, value);
            }
        }
    }

    /// <summary>
    /// A local hit takes priority over the server. For example, if the key holds 5 locally and 7 on
    /// the server, LocalAndServer returns 5. The server is consulted only when it holds the key and
    /// local read-only mode is off.
    /// </summary>
    T GetValue<T>(string sKey, T oDefaultValue, UserDataStore eUserStore)
    {
        if (eUserStore.IsLocal())
        {
            string localKey = getUserDataKey(sKey);
            if (localKey != null && ZUserKeys.HasKey(sKey))
            {
                return ZUserKeys.GetValue<T>(sKey, oDefaultValue);
            }
        }

        if (!forceLocalReadOnly && eUserStore.IsServer())
        {
            if (m_ParseUserLogin != null && hasKey(sKey, UserDataStore.Server))
            {
                return (T)ParseGetValue(sKey, typeof(T), oDefaultValue);
            }
        }

        // Last but not least, default value.
        return oDefaultValue;
    }

    /// <summary>
    /// Writes go to each selected store independently, and forceLocalReadOnly does not stop the
    /// server write.
    /// </summary>
    void SetValue<T>(string sKey, T oValue, UserDataStore eUserStore)
    {
        if (eUserStore.IsLocal())
        {
            string localKey = getUserDataKey(sKey);
            if (localKey != null)
            {
                ZUserKeys.SetValue<T>(sKey, oValue);
            }
        }

        if (eUserStore.IsServer())
        {
            if(m_ParseUserLogin != null)
            {
                ParseSetValue(sKey, typeof(T), oValue);
            }
        }
    }

    public int getInt(string statKey, int nDefaultValue = 0, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        return GetValue(statKey, nDefaultValue, eUserStore);
    }

    public void setInt(string statKey, int nValue, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        SetValue(statKey, nValue, eUserStore);
        // The event fires for these two keys whichever store was written.
        if (statKey.Equals("CoinsEarned") || statKey.Equals("CoinsSpent"))
        {
            ZEventSystem.Raise(new CoinsUpdatedEvent());
        }
    }

    /// <summary>
    /// This is a read-modify-write through the same stores. If the key is missing, nInitialValue 10
    /// and nValue 3 give 13, which is stored and returned.
    /// </summary>
    public int addInt(string sKey, int nValue, int nInitialValue = 0, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        int nTotal = getInt(sKey, nInitialValue, eUserStore) + nValue;
        setInt(sKey, nTotal, eUserStore);
        return nTotal;
    }

    public void setFloat(string statKey, float fValue, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        SetValue(statKey, fValue, eUserStore);
    }

    public string getString(string statKey, string sDefaultValue = EmptyString, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        return GetValue(statKey, sDefaultValue, eUserStore);
    }

    public void setString(string statKey, string sValue, UserDataStore eUserStore = UserDataStore.LocalAndServer )
    {
        SetValue(statKey, sValue, eUserStore);
    }

    /// <summary>
    /// A missing key reads as true unless another default is passed.
    /// </summary>
    public bool getBool(string statKey, bool bDefaultValue = true, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        return GetValue<bool>(statKey, bDefaultValue, eUserStore);
    }
    public void setBool(string statKey, bool bValue, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        SetValue<bool>(statKey, bValue, eUserStore);
    }
    
    public object getObject(string statKey, object sDefaultValue = null, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        return GetValue(statKey, sDefaultValue, eUserStore);
    }

    /// <summary>
    /// Only the local store is read, and elements that are not strings are silently dropped.
    /// </summary>
    public List<string> getListString(string statkey)
    {
        List<object> objList = getList(statkey, UserDataStore.Local);
        if (objList == null)
        {
            return null;
        }

        List<string> strList = new List<string>();
        foreach (object val in objList)
        {
            if (val is string)
            {
                strList.Add((string)val);
            }
        }
        return strList;
    }

    public void setListString(string statkey, List<string> list, UserDataStore eUserStore = UserDataStore.Local)
    {
        List<object> objList = new List<object>();
        foreach (string val in list)
        {
            objList.Add(val);
        }
        setList(statkey, objList, eUserStore);
    }


    /// <summary>
    /// An element that cannot be converted is logged and becomes 0, so the result keeps the source
    /// length; ["5","x"] gives [5,0].
    /// </summary>
    public List<int> getListInt(string statkey, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        List<object> objList = getList(statkey, eUserStore);
        if (objList == null)
        {
            return null;
        }

        List<int> intList = new List<int>();
        foreach (object val in objList)
        {
            int intVal = 0;
            try
            {
                intVal = Convert.ToInt32 (val);
            }
            catch (Exception e)
            {
                s_Log.Warning("getListInt", "Error: {0} // {1}", e.Message, statkey);
            }
            intList.Add(intVal);
        }
        return intList;
    }

    public List<object> getList(string statKey, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        if (eUserStore.IsLocal())
        {
            List<object> list = new List<object>();

            string localKey = getUserDataKey(statKey);
            // With a local scope, this branch always returns a list. The list is empty when
            // nothing decodes, and the branch is taken when the key exists locally or the server
            // was not requested.
            if ( localKey != null && (ZUserKeys.HasKey(statKey) || !eUserStore.IsServer()) )
            {
                string jsonString = ZUserKeys.GetString(statKey, string.Empty);
                ArrayList arrayList = (ArrayList)ZMiniJSON.Decode(jsonString);
                if ( arrayList != null )
                {
                    foreach ( object obj in arrayList )
                    {
                        list.Add (obj);
                    }
                }
                return list;
            }
        }

        if (!forceLocalReadOnly && eUserStore.IsServer())
        {
            if ( m_ParseUserLogin != null )
            {
                // With LocalAndServer, a key missing locally but present on the server is returned
                // from here.
                List<object> list  = GetValue<List<object>>(statKey, null, eUserStore);
                if ( list != null )
                {
                    return list;
                }
            }
        }
        // The fallback is an empty list when a local scope was requested and exists; otherwise it
        // is null.
        return (eUserStore.IsLocal() && getUserDataKey(statKey) != null) ? new List<object>() : null;
    }

    public void setListInt(string statkey, List<int> list, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        List<object> objList = new List<object>();
        foreach (int intVal in list)
        {
            objList.Add(intVal);
        }
        setList(statkey, objList, eUserStore);
    }

    public void setList<T>(string statKey, List<T> list, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        if (eUserStore.IsLocal())
        {
            string localKey = getUserDataKey(statKey);
            if ( localKey != null )
            {
                // The local copy is stored as a JSON string. The server copy is boxed into a
                // List<object>, which ParseSetValue then turns into an ArrayList.
                string jsonString = ZMiniJSON.Encode(new ArrayList(list));
                ZUserKeys.SetString(statKey, jsonString);
            }
        }

        if (eUserStore.IsServer())
        {
            if (m_ParseUserLogin != null)
            {
                List <object> parseList = new List<object>();
                foreach (T val in list)
                {
                    parseList.Add(val);
                }
                SetValue(statKey, parseList, UserDataStore.Server);
            }
        }
    }

    /// <summary>
    /// Parsing goes through TimeUtils.TryParseUTC, and sFormat appears only in the error log. On
    /// failure, outTime is set to AppTime.Now and the method returns false.
    /// </summary>
    protected bool parseDateString(string sDate, string sFormat, out DateTime outTime)
    {
        DateTime parseTime = new DateTime();

        if (leash.core.time.TimeUtils.TryParseUTC(sDate, out parseTime))
        {
            outTime = parseTime;
            return true;
        }
        else
        {
            s_Log.Error("parseDateString", "Error parsing date: {0} with format: {1}", sDate, sFormat);
        }

        outTime = leash.core.time.AppTime.Now;
        return false;
    }

    /// <summary>
    /// On the server, dates are plain strings. An empty value or one that fails to parse returns
    /// oDefaultDate, not the current time.
    /// </summary>
    public DateTime getDate(string statKey, string sDateFormat, DateTime oDefaultDate, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        if (eUserStore.IsLocal())
        {
            string localKey = getUserDataKey(statKey);
            if (localKey != null && ZUserKeys.HasKey(statKey))
            {
                return ZUserKeys.GetDate(statKey, oDefaultDate);
            }
        }
        if (eUserStore.IsServer())
        {
            string dateStr = null;

            // Try user property on parse.
            if (!forceLocalReadOnly && eUserStore.IsServer() && m_ParseUserLogin != null && hasKey(statKey, UserDataStore.Server))
            {
                dateStr = (string)ParseGetValue(statKey, typeof(string), string.Empty);
            }

            if (!string.IsNullOrEmpty(dateStr))
            {
                DateTime parsedTime;
                if (parseDateString(dateStr, sDateFormat, out parsedTime))
                {
                    return parsedTime;
                }
                else
                {
                    return oDefaultDate;
                }
            }
        }
        return oDefaultDate;
    }

    public void setDate(string sKey, DateTime oDate, string sDateFormat, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        if (eUserStore.IsLocal())
        {
            string localKey = getUserDataKey(sKey);
            if (localKey != null)
            {
                ZUserKeys.SetDate(sKey, oDate, sDateFormat);
            }
        }
        if (eUserStore.IsServer())
        {
            // The server copy is the date formatted with sDateFormat, and it is read back through
            // parseDateString.
            string dataKey = oDate.ToString(sDateFormat);

            if (eUserStore.IsServer())
            {
                if (m_ParseUserLogin != null)
                {
                    ParseSetValue(sKey, typeof(string), dataKey);
                }
            }
        }
    }

    /// <summary>
    /// A missing or empty string, or one that does not decode, yields null; otherwise each key
    /// becomes its string form.
    /// </summary>
    public Dictionary<string, object> getDictionary(string sKey, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        string sPowerups = getString(sKey, string.Empty, eUserStore);
        if (sPowerups == null || sPowerups.Length == 0)
            return null;

        // Create object based on stream and return it.
        Hashtable mPowerups = (Hashtable)ZMiniJSON.Decode(sPowerups);
        if (mPowerups == null)
            return null;

        Dictionary<string, object> dataBlock = new Dictionary<string, object>();

        foreach (DictionaryEntry pEntry in mPowerups)
        {
            dataBlock.Add(pEntry.Key.ToString(), pEntry.Value);
        }
        return dataBlock;
    }

    /// <summary>
    /// A null dictionary is stored as an empty string, which getDictionary reads back as null.
    /// </summary>
    public void setDictionary(string sKey, Dictionary<string, object> dataBlock, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        string jsonData = string.Empty;
        if(dataBlock != null)
        {
            jsonData = toJSON(dataBlock);           
        }

        setString(sKey, jsonData, eUserStore);
    }

    /// <summary>
    /// An empty stored string yields null rather than an empty table.
    /// </summary>
    public System.Collections.Hashtable getHashTable(string sKey, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        string jsonString = getString(sKey, EmptyString, eUserStore);

        if (jsonString == null || jsonString.Length == 0)
            return null;

        return (System.Collections.Hashtable)ZMiniJSON.Decode(jsonString);
    }

    public void setHashTable(string sKey, Hashtable pHashtable, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        string jsonString = ZMiniJSON.Encode(pHashtable);
        setString(sKey, jsonString, eUserStore);
    }

    /// <summary>
    /// The value is kept as a two-decimal string, so 4.5 is saved as "4.50". The getter reads from
    /// the current-user singleton and yields 0 when parsing fails. The setter writes to this
    /// instance and then saves the singleton to both stores.
    /// </summary>
    public float totalSpent
    {
        get
        {
            float estimatedTotal;
            //Get the Estimated value from ServerData            
            float.TryParse(zCurrentUser.instance.getString("TotalSpent", EmptyString), out estimatedTotal);
            return estimatedTotal;
        }
        set
        {
            setString("TotalSpent", value.ToString("0.00"));
            zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Total Spent Updated (Legacy Renrobex)");   //Save to Local (WelmeRa) and Server (PersistentPlayerState)
        }
    }

    public List<string> GetKeys(UserDataStore eUserStore)
    {
        // When the local flag is set, only local keys categorised as user progress are returned,
        // so LocalAndServer never lists server keys.
        if (eUserStore.IsLocal())
        {
            List<string> keyList = new List<string>();
            foreach (string key in WelmeRa.PlayerPrefs.Instance.GetKeys() )
            {
                if ( ZUserKeys.GetKeyCategory( key ) == ZUserKeys.EKeyCategory.eUserProgressKey )
                {
                    keyList.Add( key );
                }
            }
            return keyList;
        }

        if (eUserStore.IsServer())
        {
            if (m_ParseUserLogin != null)
            {
                return new List<string>(m_ParseUserLogin.Keys);
            }
        }
        return new List<string>();
    }

    public bool hasKey(string sKey, UserDataStore eUserStore = UserDataStore.LocalAndServer)
    {
        if (eUserStore.IsLocal())
        {
            string localKey = getUserDataKey(sKey);
            if (localKey != null && ZUserKeys.HasKey(sKey))
            {
                return true;
            }
        }

        if (!forceLocalReadOnly && eUserStore.IsServer())
        {
            if (m_ParseUserLogin != null && m_ParseUserLogin.ContainsKey(sKey))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Copy skips these keys, so this user keeps its own username and email.
    /// </summary>
    public bool isReservedKey(string sKey)
    {
        switch (sKey)
        {
            case "username":
            case "email":
                return true;
        }
        return false;
    }

    /// <summary>
    /// This does nothing without a server user. Otherwise it clears the local server data,
    /// reinitializes player progress, and then reloads every key from the server user.
    /// </summary>
    public void ResetToServerData()
    {
        if (m_ParseUserLogin != null)
        {
            ZUserKeys.ResetLocServData();
            leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress> ().Reinitialize();
            ZUserKeys.SetAllKeysFromParseUser(m_ParseUserLogin);
        }
    }

    public void Copy(zUser zFrom)
    {
        if (m_ParseUserLogin != null && zFrom.m_ParseUserLogin != null)
        {
            // The keys are collected first, so the removals happen after the enumeration of Keys
            // has ended.
            List<string> keys = new List<string>();
            foreach (string key in m_ParseUserLogin.Keys)
            {
                if (!isReservedKey(key))
                {
                    keys.Add(key);
                }
            }
            for (int k = 0; k < keys.Count; k++)
            {
                m_ParseUserLogin.Remove(keys[k]);
            }

            // Non-reserved keys end up matching the source exactly, because keys that exist only
            // in the target were removed above.
            foreach (string key in zFrom.m_ParseUserLogin.Keys)
            {
                if (!isReservedKey(key))
                {
                    m_ParseUserLogin.Set(key, zFrom.m_ParseUserLogin.GetObject(key));
                }
            }
        }
    }

    #region utility_functions
    //*******************************************************
    // Convenience methods
    //*******************************************************
    public static string toJSON(Dictionary<string, object> dictionary)
    {
        // The dictionary is wrapped in a Hashtable because that is what ZMiniJSON.Encode is given
        // here.
        Hashtable hashtable = new Hashtable(dictionary);
        string jsonString = ZMiniJSON.Encode(hashtable);
        return jsonString;
    }

    /// <summary>
    /// Null maps to 0, and a double is rounded by Convert. A string is tried as an int first, then
    /// as a double rounded with RoundToInt, so "2.6" gives 3; a string that parses as neither gives
    /// 0. Any other type, such as long or float, throws.
    /// </summary>
    public static int getInt(object parsedInt)
    {
        if (parsedInt == null)
        {
            return 0;
        }
        else if (parsedInt is int)
        {
            return (int)parsedInt;
        }
        else if (parsedInt is double)
        {
            return Convert.ToInt32 (parsedInt);
        }
        else if (parsedInt is string)
        {
            int value = 0;
            double dValue;
            if (!int.TryParse((string)parsedInt, out value))
            {
                if (double.TryParse((string)parsedInt, out dValue))
                {
                    value = UnityEngine.Mathf.RoundToInt((float)dValue);
                }
            }
            return value;
        }

        throw new System.Exception("Invalid value for integer");
    }
    #endregion // utility_functions
}

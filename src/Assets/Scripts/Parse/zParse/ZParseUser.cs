using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's Parse user: the keys and values kept on it (lists are kept as ArrayLists, as Parse answers them).
/// CurrentUser is the signed-in one (null when signed out).
/// </summary>
public class ZParseUser
{
	private readonly Hashtable m_Values = new Hashtable();

	public static ZParseUser CurrentUser { get; set; }

	public static void LogOut()
	{
		CurrentUser = null;
	}

	public string Email { get; set; }

	public IEnumerable<string> Keys
	{
		get
		{
			List<string> keys = new List<string>();
			foreach ( object key in m_Values.Keys )
			{
				keys.Add( key.ToString() );
			}
			return keys;
		}
	}

	public bool ContainsKey( string key )
	{
		return m_Values.ContainsKey( key );
	}

	public object GetObject( string key )
	{
		return m_Values[key];
	}

	public void Set( string key, object value )
	{
		m_Values[key] = value;
	}

	public void Remove( string key )
	{
		m_Values.Remove( key );
	}

	public bool TryGetObject( string key, out object value )
	{
		value = m_Values[key];
		return m_Values.ContainsKey( key );
	}

	public bool TryGetString( string key, out string value )
	{
		object stored = m_Values[key];
		value = stored != null ? stored.ToString() : null;
		return stored != null;
	}

	public bool TryGetInt( string key, out int value )
	{
		value = 0;
		object stored = m_Values[key];
		if ( stored is IConvertible && !( stored is string ) )
		{
			value = Convert.ToInt32( stored );
			return true;
		}
		return stored is string && int.TryParse( (string)stored, out value );
	}

	public bool TryGetBool( string key, out bool value )
	{
		value = false;
		object stored = m_Values[key];
		if ( stored is bool )
		{
			value = (bool)stored;
			return true;
		}
		return stored is string && bool.TryParse( (string)stored, out value );
	}

	public bool TryGetList( string key, out List<object> value )
	{
		value = null;
		IList stored = m_Values[key] as IList;
		if ( stored == null )
		{
			return false;
		}
		value = new List<object>();
		foreach ( object item in stored )
		{
			value.Add( item );
		}
		return true;
	}
}

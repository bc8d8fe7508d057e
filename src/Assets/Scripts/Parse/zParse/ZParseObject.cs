using System;
using System.Collections;
using Procurios.Public;

/// <summary>
/// An object of a Parse class (its keys and values); StoreAsync saves it to /classes/{class}, updating the
/// stored object when it has an objectId.
/// </summary>
public class ZParseObject
{
	public const string kObjectIdKey = "objectId";

	private readonly string m_ClassName;
	private readonly Hashtable m_Values;

	public ZParseObject( string className, Hashtable values )
	{
		m_ClassName = className;
		m_Values = values != null ? new Hashtable( values ) : new Hashtable();
	}

	public void Set( string key, object value )
	{
		m_Values[key] = value;
	}

	public string GetString( string key, string defaultValue )
	{
		object value = m_Values[key];
		return value != null ? value.ToString() : defaultValue;
	}

	public bool TryGetInt( string key, out int value )
	{
		value = 0;
		object stored = m_Values[key];
		if ( stored == null )
		{
			return false;
		}
		try
		{
			value = Convert.ToInt32( stored );
			return true;
		}
		catch ( FormatException )
		{
			return false;
		}
	}

	public ZParseOperation StoreAsync()
	{
		string objectId = GetString( kObjectIdKey, null );
		Hashtable body = new Hashtable( m_Values );
		body.Remove( kObjectIdKey );
		body.Remove( "createdAt" );
		body.Remove( "updatedAt" );
		string json = JSON.JsonEncode( body ) ?? "{}";
		return objectId != null
			? ZParse.Send( ZParse.kClassesEndpoint + m_ClassName + "/" + objectId, "PUT", json, 0, null, null )
			: ZParse.Send( ZParse.kClassesEndpoint + m_ClassName, "POST", json, 0, null, null );
	}
}

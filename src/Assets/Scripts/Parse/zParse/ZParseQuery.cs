using System;
using System.Collections;
using Procurios.Public;

/// <summary>
/// A query of a Parse class: the objects whose keys equal the given values, fetched from /classes/{class}.
/// </summary>
public class ZParseQuery
{
	private readonly string m_ClassName;
	private readonly Hashtable m_Where = new Hashtable();

	public ZParseQuery( string className )
	{
		m_ClassName = className;
	}

	public ZParseQuery WhereEqualTo( string key, object value )
	{
		m_Where[key] = value;
		return this;
	}

	/// <summary>
	/// Runs the query; the operation's Results hold the matching objects (each a Hashtable).
	/// </summary>
	public ZParseOperation RunAsync()
	{
		string where = Uri.EscapeDataString( JSON.JsonEncode( m_Where ) ?? "{}" );
		return ZParse.Send( ZParse.kClassesEndpoint + m_ClassName + "?where=" + where, "GET", null, 0, null, null );
	}
}

using System.Collections.Generic;

/// <summary>
/// An ordered list of named values for an analytics event: new SOList { { "name", value }, ... }.
/// </summary>
public class SOList : List<KeyValuePair<string, object>>
{
	public void Add(string sKey, object oValue)
	{
		Add(new KeyValuePair<string, object>(sKey, oValue));
	}
}

using System.Collections.Generic;

/// <summary>
/// An ordered list of key/value pairs (keys may repeat).
/// </summary>
public class KVList<K, V> : List<KeyValuePair<K, V>>
{
	public void Add(K key, V value)
	{
		Add(new KeyValuePair<K, V>(key, value));
	}
}

using System;

/// <summary>
/// An int kept in memory masked by a per-value random key, so that memory scanners don't find the plain value.
/// Converts to and from int.
/// </summary>
public struct CObfuscatedInt
{
	private static readonly Random s_Random = new Random();

	private int m_Key;
	private int m_Masked;

	public CObfuscatedInt(int value)
	{
		lock (s_Random)
		{
			m_Key = s_Random.Next(int.MinValue, int.MaxValue);
		}
		m_Masked = value ^ m_Key;
	}

	public int Value
	{
		get { return m_Masked ^ m_Key; }
	}

	public static implicit operator CObfuscatedInt(int value)
	{
		return new CObfuscatedInt(value);
	}

	public static implicit operator int(CObfuscatedInt value)
	{
		return value.Value;
	}

	public override string ToString()
	{
		return Value.ToString();
	}
}

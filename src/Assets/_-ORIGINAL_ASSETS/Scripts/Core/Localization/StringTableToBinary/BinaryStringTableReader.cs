using System;
using System.Collections.Generic;
using System.Text;

namespace StringTableToBinary
{
	/// <summary>
	/// Reads the entries of a string table as the game ships it (a TextAsset's bytes): UTF-8 text, one entry a line,
	/// the string id, a tab, then the string. Blank lines and lines that begin with "//" are skipped. Each entry comes
	/// back under the id's hash (StringTableToBinaryGlobal.GetHashCode), which is how tables are looked up.
	/// </summary>
	public class BinaryStringTableReader
	{
		private const char kSeparator = '\t';
		private const string kComment = "//";

		private readonly List<KeyValuePair<int, string>> m_Entries;
		private int m_Index;

		private BinaryStringTableReader(List<KeyValuePair<int, string>> entries)
		{
			m_Entries = entries;
		}

		public static BinaryStringTableReader CreateDataReader(byte[] bytes)
		{
			List<KeyValuePair<int, string>> entries = new List<KeyValuePair<int, string>>();
			if (bytes != null)
			{
				int start = (bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF) ? 3 : 0;
				string text = Encoding.UTF8.GetString(bytes, start, bytes.Length - start);
				string[] lines = text.Split('\n');
				for (int i = 0; i < lines.Length; ++i)
				{
					string line = lines[i].TrimEnd('\r');
					if (line.Length == 0 || line.StartsWith(kComment, StringComparison.Ordinal))
					{
						continue;
					}

					int separator = line.IndexOf(kSeparator);
					if (separator <= 0)
					{
						continue;
					}

					string key = line.Substring(0, separator);
					string entry = line.Substring(separator + 1);
					entries.Add(new KeyValuePair<int, string>(StringTableToBinaryGlobal.GetHashCode(key), entry));
				}
			}
			return new BinaryStringTableReader(entries);
		}

		/// <summary>
		/// The next entry of the table; false once every entry has been read.
		/// </summary>
		public bool GetEntry(out int idHash, out string entry)
		{
			if (m_Index >= m_Entries.Count)
			{
				idHash = 0;
				entry = null;
				return false;
			}

			idHash = m_Entries[m_Index].Key;
			entry = m_Entries[m_Index].Value;
			++m_Index;
			return true;
		}
	}
}

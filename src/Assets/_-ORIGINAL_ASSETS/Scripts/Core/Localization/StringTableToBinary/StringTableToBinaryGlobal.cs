namespace StringTableToBinary
{
	/// <summary>
	/// What the string tables and their readers share: the hash that turns a string id (a key such as "#UI_OK")
	/// into the int id that a table's entries are stored under.
	/// </summary>
	public static class StringTableToBinaryGlobal
	{
		private const uint kFnvOffsetBasis = 2166136261;
		private const uint kFnvPrime = 16777619;

		/// <summary>
		/// The id of a string key: the same in every process and on every platform (32-bit FNV-1a over the key's
		/// UTF-16 code units), unlike string.GetHashCode, which .NET randomizes per process.
		/// </summary>
		public static int GetHashCode(string key)
		{
			if (key == null)
			{
				return 0;
			}

			uint hash = kFnvOffsetBasis;
			for (int i = 0; i < key.Length; ++i)
			{
				char c = key[i];
				hash = (hash ^ (uint)(c & 0xFF)) * kFnvPrime;
				hash = (hash ^ (uint)(c >> 8)) * kFnvPrime;
			}
			return unchecked((int)hash);
		}
	}
}

/*
 * Holds one named table of localized strings, keyed by an integer hash of each string id. Keys go
 * through StringTableToBinaryGlobal.GetHashCode, the same hash UnprocessedLocString uses for
 * string keys, so lookups by string and by hash reach the same entry. Each entry stores its tokens
 * wrapped in an UnprocessedLocString that also records this table's name.
 */
using System.Collections.Generic;

using leash.core.localization.tokens;

using StringTableToBinary;

namespace leash.core.localization
{
    public class StringTable
    {
        #region Members

        /// <summary>
        /// Exposed directly through Strings, so callers can change entries without passing through
        /// AddEntry's duplicate check.
        /// </summary>
        private Dictionary<int, UnprocessedLocString>	m_Strings = new Dictionary<int, UnprocessedLocString>();
        private string                                  m_TableName;

        #endregion Members

        #region Properties

		public Dictionary<int, UnprocessedLocString> Strings
        {
			get { return( this.m_Strings ); }
        }

        #endregion Properties

        #region Constructors & Destructors

        public StringTable(string tableName)
        {
            m_TableName = tableName;
        }

        #endregion Constructors & Destructors

        #region Entries

        public bool AddEntry(string key, IToken[] tokens)
        {
            int keyHash = StringTableToBinaryGlobal.GetHashCode(key);
            return this.AddEntry(keyHash, tokens);
        }

        /// <summary>
        /// The first entry for a hash wins: a later one with the same hash, including a different
        /// key that hashes to the same value, is refused with a warning and false.
        /// </summary>
        public bool AddEntry(int keyHash, IToken[] tokens)
        {
            if (this.m_Strings.ContainsKey(keyHash))
            {
                LocUtils.LogWarning("[StringTable.AddEntry] Trying to add the same key more than once");
                return false;
            }

            UnprocessedLocString unprocessedLocString = new UnprocessedLocString(this.m_TableName, keyHash, tokens);
            this.m_Strings.Add(keyHash, unprocessedLocString);

            return true;
        }

        /// <summary>
        /// Logs and returns null for a null or unknown key; StringTableProcessor.GetString then
        /// builds a missing-string placeholder instead.
        /// </summary>
        public UnprocessedLocString GetEntry(string key)
        {
            if (key == null)
            {
                LocUtils.LogError("[StringTable.GetEntry] Can't look up a null key!");
                return null;
            }

            int keyHash = StringTableToBinaryGlobal.GetHashCode(key);
            if (!this.m_Strings.ContainsKey(keyHash))
            {
                LocUtils.LogWarning("[StringTable.GetEntry] Couldn't find key (" + key + ") in string table (" + this.m_TableName + ").");
                return null;
            }

            return this.m_Strings[keyHash];
        }

        /// <summary>
        /// Unlike the string overload, a miss here returns null without logging.
        /// </summary>
        public UnprocessedLocString GetEntry(int keyHash)
        {
            if (!this.m_Strings.ContainsKey(keyHash))
            {
                return null;
            }

            return this.m_Strings[keyHash];
        }

        #endregion Entries
    }
}

/*
 * Represents one stored string as tokens plus the table and key it came from, or as a token-less
 * placeholder when the lookup failed. StringTableProcessor renders the tokens, and ToString
 * rebuilds a readable form used for logging and for the missing-string marker.
 */
using System.Text;

using leash.core.localization.tokens;

using StringTableToBinary;

namespace leash.core.localization
{
    public class UnprocessedLocString
    {
        #region Members

        private IToken[]    m_Tokens;
        private string      m_TableName;
        private string      m_Key;
        private int         m_KeyHash = -1;

        #endregion Members

        #region Properties

        /// <summary>
        /// True only for placeholders from the two-argument constructors or for a null token array.
        /// An empty array still counts as present and renders as empty text.
        /// </summary>
        public bool IsMissing
        {
            get { return (m_Tokens == null); }
        }

        public IToken[] Tokens
        {
            get { return (m_Tokens); }
        }

        public string TableName
        {
            get { return (m_TableName); }
        }

        public int KeyHash
        {
        	get { return (m_KeyHash); }
        }

        public bool ShouldProcessImmediately
        {
            // If loc string has only 1 token and that token is a StringPart then the loc string can be processed immediately.
            get { return ((m_Tokens != null) && (m_Tokens.Length == 1) && (m_Tokens[0].GetType() == typeof(StringPart))); }
        }

        #endregion Properties

        #region Constructor & Destructor

        public UnprocessedLocString(string tableName, int keyHash)
        {
            m_TableName = tableName;
            m_KeyHash = keyHash;
        }

        public UnprocessedLocString(string tableName, string key)
        {
            m_TableName = tableName;
            m_Key = key;
            // Uses the same hash StringTable uses for string keys, so a placeholder's KeyHash
            // equals that of the entry that was not found.
            m_KeyHash = StringTableToBinaryGlobal.GetHashCode(key);
        }

        public UnprocessedLocString(string tableName, int keyHash, IToken[] tokens)
            : this(tableName, keyHash)
        {
            m_Tokens = tokens;
        }

        #endregion Constructor & Destructor

        #region Public Methods

        /// <summary>
        /// A placeholder prints its table, a dash, and the key, or the hash when built from a hash,
        /// for example strings-#Title or strings-12345. A present string joins each token's
        /// ToString, which for StringPart is its literal text.
        /// </summary>
        public override string ToString()
        {
            if (IsMissing)
            {
                return (m_TableName + LocUtils.kDashCharacter + (m_Key ?? m_KeyHash.ToString()));
            }

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < m_Tokens.Length; ++i)
            {
                builder.Append(m_Tokens[i].ToString());
            }

            return (builder.ToString());
        }

        #endregion Public Methods
    }
}

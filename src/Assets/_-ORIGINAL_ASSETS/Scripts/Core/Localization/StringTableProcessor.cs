/*
 * Owns the loaded string tables and turns stored entries into display text.
 * AddStringTableFromTextAsset reads a binary table, and Tokenize splits each entry at the
 * configured begin and end markers into literal StringPart tokens and generated tokens, which are
 * stored in a StringTable. At display time GetString finds the entry, or a missing placeholder,
 * and ProcessString renders it token by token. Self-processing tokens render themselves, and
 * context tokens go to handlers found first in the caller's contexts and then in the global ones.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using leash.core.localization.tokens;

using StringTableToBinary;

namespace leash.core.localization
{
    public class StringTableProcessor
    {
        #region Members

        /// <summary>
        /// Created on first use through GlobalTokenContexts. ProcessString reads the field
        /// directly, and while it is null the global fallback simply finds nothing.
        /// </summary>
        private TokenContextCollection				m_GlobalTokenContexts;
		/// <summary>
		/// Keyed by tableName.GetHashCode(), so every lookup needs a non-null name, and two names
		/// with the same hash count as one table.
		/// </summary>
		private Dictionary<int, StringTable>		m_StringTables = new Dictionary<int, StringTable>();

        #endregion Members

        #region Properties

        public Dictionary<int, StringTable> StringTables
        {
            get { return m_StringTables; }
        }

        private TokenContextCollection GlobalTokenContexts
        {
            get { return m_GlobalTokenContexts ?? (m_GlobalTokenContexts = new TokenContextCollection()); }
        }

        #endregion Properties

        #region Loc String Management

        /// <summary>
        /// Passes both GetString overloads and ProcessString to LocString.Create as callbacks,
        /// together with the key and parameters.
        /// </summary>
        public LocString CreateLocString(string tableName, string key, bool processImmediately, params object[] parameters)
        {
            return LocString.Create(tableName, 
                                    key, 
                                    processImmediately, 
                                    GetString, 
                                    GetString, 
                                    ProcessString, 
                                    parameters);
        }

        public LocString CreateLocString(string tableName, int keyHash, bool processImmediately, params object[] parameters)
        {
            return LocString.Create(tableName, 
                                    keyHash,
                                    processImmediately,
                                    GetString, 
                                    GetString,
                                    ProcessString,
                                    parameters);
        }

        /// <summary>
        /// Never returns null. When the table or the entry is missing, it returns a token-less
        /// UnprocessedLocString whose IsMissing is true, so processing shows a marked placeholder
        /// instead of failing.
        /// </summary>
        public UnprocessedLocString GetString(string tableName, string key)
        {
            UnprocessedLocString locString = null;

            StringTable stringTable = GetStringTable(tableName);
            if (stringTable != null)
            {
                locString = stringTable.GetEntry(key);
            }

            if (locString == null)
            {
                locString = new UnprocessedLocString(tableName, key);
            }

            return locString;
        }

        /// <summary>
        /// Uses the same fallback as the string overload, but the placeholder carries only the
        /// hash, so its text shows the number instead of the key.
        /// </summary>
        public UnprocessedLocString GetString(string tableName, int keyHash)
        {
            UnprocessedLocString locString = null;

            StringTable stringTable = GetStringTable(tableName);
            if (stringTable != null)
            {
                locString = stringTable.GetEntry(keyHash);
            }

            if (locString == null)
            {
                locString = new UnprocessedLocString(tableName, keyHash);
            }

            return locString;
        }

        /// <summary>
        /// Without a contexts argument, only the global contexts are searched.
        /// </summary>
        public string GetProcessedString(string tableName, string key, params object[] parameters)
        {
            return GetProcessedStringInternal(tableName, key, null, parameters);
        }

		public string GetProcessedString(string tableName, int keyHash, params object[] parameters)
        {
			return GetProcessedStringInternal(tableName, keyHash, null, parameters);
        }

        public string GetProcessedString(string tableName, string key, TokenContextCollection contexts, params object[] parameters)
        {
			return GetProcessedStringInternal(tableName, key, contexts, parameters);
        }

        public string GetProcessedString(string tableName, int keyHash, TokenContextCollection contexts, params object[] parameters)
        {
			return GetProcessedStringInternal(tableName, keyHash, contexts, parameters);
        }

        private string GetProcessedStringInternal(string tableName, string key, TokenContextCollection contexts, params object[] parameters)
        {
            UnprocessedLocString locString = this.GetString(tableName, key);
            if (locString != null)
            {
                return ProcessString(locString, contexts, parameters);
            }

            return null;
        }
        
        private string GetProcessedStringInternal(string tableName, int keyHash, TokenContextCollection contexts, params object[] parameters)
        {
            UnprocessedLocString locString = this.GetString(tableName, keyHash);
            if (locString != null)
            {
                return ProcessString(locString, contexts, parameters);
            }

            return null;
        }

        /// <summary>
        /// A missing string renders as its table and key between triple asterisks; for example, key
        /// #Title in table strings gives ***strings-#Title***. Otherwise each token is resolved in
        /// order and the results are concatenated. A token that no route could resolve is logged
        /// and its own ToString text is used, so the output is never cut short.
        /// </summary>
        public string ProcessString(UnprocessedLocString unprocessedLocString, TokenContextCollection contexts, object[] parameters)
        {
            StringBuilder processedStringBuilder = new StringBuilder();
            if (unprocessedLocString.IsMissing)
            {
                return "***" + unprocessedLocString.ToString() + "***";
            }

            for (int i = 0; i < unprocessedLocString.Tokens.Length; ++i)
            {
                IToken token = unprocessedLocString.Tokens[i];
                string processedToken = null;

                // A token that implements both interfaces is treated only as a context token,
                // because that check comes first.
                IContextToken contextToken = token as IContextToken;
                if (contextToken == null)
                {
                    ISelfProcessingToken selfProcessingToken = token as ISelfProcessingToken;
                    // The global retry happens only when the first attempt returned null; a
                    // StringPart that has text never needs it.
                    if ((selfProcessingToken != null) && (!ProcessSelfProcessingToken(contexts, selfProcessingToken, parameters, out processedToken)))
                    {
                        ProcessSelfProcessingToken(this.m_GlobalTokenContexts, selfProcessingToken, parameters, out processedToken);
                    }
                }
                else
                {
                    // Caller contexts are tried before global ones, so a handler passed in for
                    // this call overrides a global handler for the same key and type.
                    if (!ProcessTokenContextCollection(contexts, token, parameters, out processedToken))
                    {
                        ProcessTokenContextCollection(this.m_GlobalTokenContexts, token, parameters, out processedToken);
                    }
                }

                if (processedToken != null)
                {
                    processedStringBuilder.Append(processedToken);
                }
                else
                {
                    LocUtils.LogWarning("[LocManager.ProcessString] Couldn't process token (" + token + ").");
                    processedStringBuilder.Append(token);
                }
            }

            return processedStringBuilder.ToString();
        }

        /// <summary>
        /// Returns false without changes for a duplicate table name or a null asset. The duplicate
        /// check runs first, so a null tableName throws there. Entries that fail to tokenize are
        /// skipped rather than aborting the table, and duplicate hashes are refused by
        /// StringTable.AddEntry, so the result is true even when some entries were dropped.
        /// </summary>
        public bool AddStringTableFromTextAsset( string tableName, TextAsset textAsset )
        {
            int tableHash = tableName.GetHashCode();
            if (this.m_StringTables.ContainsKey(tableHash))
            {
                LocUtils.LogWarning("[LocManager.AddStringTableFromFile] A table with name (" + tableName + ") already exists.");
                return false;
            }

            if (textAsset == null)
            {
                return false;
            }

            StringTable stringTable = this.CreateStringTable(tableName);
            if (stringTable != null)
            {
                BinaryStringTableReader stringTableDataReader = BinaryStringTableReader.CreateDataReader(textAsset.bytes);

                int idHash;
                string entry;
                while (stringTableDataReader.GetEntry(out idHash, out entry))
                {
                    IToken[] tokens = Tokenize(entry, tableName);

                    if (tokens != null)
                    {
                        stringTable.AddEntry(idHash, tokens);
                    }
                }

                return true;
            }

            return false;
        }

        public StringTable GetStringTable(string tableName)
        {
            int hash = tableName.GetHashCode();
            return GetStringTable(hash);
        }

        /// <summary>
        /// An empty table set is reported as not initialized, separately from an unknown name; both
        /// cases return null.
        /// </summary>
        public StringTable GetStringTable(int tableNameHash)
        {
            if (m_StringTables.Count == 0)
            {
                LocUtils.LogWarning("[LocManager.GetStringTable] Trying to get a string table when LocManager hasn't been initialized.");
                return null;
            }

            if (!m_StringTables.ContainsKey(tableNameHash))
            {
                LocUtils.LogWarning("[LocManager.GetStringTable] String table not found.");
                return null;
            }

            return m_StringTables[tableNameHash];
        }

        #endregion Loc String Management

        #region String Table Management

        /// <summary>
        /// Logs an error and returns null for a name that is already registered, which
        /// AddStringTableFromTextAsset treats as failure.
        /// </summary>
        public StringTable CreateStringTable(string tableName)
        {
            int tableHash = tableName.GetHashCode();
            if (m_StringTables.ContainsKey(tableHash))
            {
                LocUtils.LogError("[LocManager.CreateStringTable] String table already exists.");
                return null;
            }

            StringTable stringTable = new StringTable(tableName);
            m_StringTables.Add(tableHash, stringTable);
            return stringTable;
        }

        #endregion String Table Management

        #region Token Processing

        /// <summary>
        /// Returns an empty array for null or empty input. Returns null when a begin marker has no
        /// end marker after it, or when no generator accepts a token's text, and the caller then
        /// drops the entry. With markers { and }, "Hello {name}!" gives StringPart("Hello "), then
        /// the token generated from "name", then StringPart("!").
        /// </summary>
        public IToken[] Tokenize(string unprocessedString, string tableName)
        {
            List<IToken> tokens = new List<IToken>();

            if (string.IsNullOrEmpty(unprocessedString))
            {
                return tokens.ToArray();
            }

            int index = 0;
            int beginPos;
            int unprocessedLength = unprocessedString.Length;
            bool success = true;

            // The markers are read from the config singleton on every pass, so the config asset
            // must be loadable before any table is tokenized.
            while ((index < unprocessedLength) && ((beginPos = unprocessedString.IndexOf(StringTableProcessorConfig.Instance.TokenBegin, index)) >= 0))
            {
                // The end search starts at the begin marker and the first end marker found closes
                // the token, so tokens do not nest.
                int endPos = unprocessedString.IndexOf(StringTableProcessorConfig.Instance.TokenEnd, beginPos);
                if (endPos < 0)
                {
                    LocUtils.LogWarning("[LocManager.BreakIntoParts] Error parsing string: missing token end symbol.");
                    success = false;
                    break;
                }

                // Literal text between the previous token and this one; adjacent tokens produce no
                // empty StringPart.
                int part1Length = beginPos - index;
                if (part1Length > 0)
                {
                    tokens.Add(new StringPart(unprocessedString.Substring(index, part1Length)));
                }
                // Steps one character past the begin marker, so the token text runs from there up
                // to, but not including, the end marker.
                beginPos++;

                string token = unprocessedString.Substring(beginPos, endPos - beginPos);

                IToken newToken = GenerateToken(token, tableName);
                if (newToken != null)
                {
                    tokens.Add(newToken);
                }
                else
                {
                    success = false;
                    break;
                }

                index = endPos + 1;
            }
            if (success)
            {
                // Text after the last token, or the whole string when it has no markers, becomes a
                // final StringPart.
                if (index < unprocessedLength)
                {
                    tokens.Add(new StringPart(unprocessedString.Substring(index)));
                }
                return tokens.ToArray();
            }

            return null;
        }

		public bool AddGlobalTokenContext(TokenContext tokenContext)
		{
			return this.GlobalTokenContexts.AddTokenContext(tokenContext);
		}

		public bool RemoveGlobalTokenContext(TokenContext tokenContext)
		{
			return this.GlobalTokenContexts.RemoveTokenContext(tokenContext);
		}

        /// <summary>
        /// Generators are asked in config order and the first non-null result wins. Null is
        /// returned with a warning when none accepts the text or the list is unset.
        /// </summary>
        private IToken GenerateToken(string token, string tableName)
        {
            IToken newToken = null;

            if (StringTableProcessorConfig.Instance.TokenGenerators != null)
            {
                for (int i = 0; i < StringTableProcessorConfig.Instance.TokenGenerators.Length; ++i)
                {
                    newToken = StringTableProcessorConfig.Instance.TokenGenerators[i].GenerateToken(token, tableName);
                    if (newToken != null)
                    {
                        return newToken;
                    }
                }
                LocUtils.LogWarning("[LocManager.GenerateToken] Token couldn't be generated from (" + token + ") using token generators in localization config.");
            }
            else
            {
                LocUtils.LogWarning("[LocManager.GenerateToken] Token generators are not yet available.  Token (" + token + ") may not be localized.");
            }

            return null;
        }

        /// <summary>
        /// Contexts are searched from the last added to the first, and each context picks the
        /// handler for this token's key and exact runtime type. A handler that returns false passes
        /// the token on to earlier contexts, and false overall means no handler rendered it.
        /// Because the lookup uses the exact Type, a handler registered for a base type or an
        /// interface is not found for a derived token type.
        /// </summary>
        private static bool ProcessTokenContextCollection(TokenContextCollection contexts, IToken token, object[] parameters, out string processedToken)
        {
			IContextToken contextToken = token as IContextToken;
			if ((contexts == null) || (contextToken == null))
			{
				processedToken = null;
				return false;
			}

            System.Type tokenType = token.GetType();

			List<TokenContext> tokenContextCollections = contexts.TokenContexts;

            for (int index = tokenContextCollections.Count - 1; index >= 0; --index)
            {
				TokenContext tokenContext = tokenContextCollections[index];

				string tokenKey = contextToken.TokenKey;
				TokenCollection.TokenDelegate tokenHandler = tokenContext.GetTokenHandler(tokenKey, tokenType);
				if (tokenHandler == null)
				{
					continue;
				}
                    
				object parameter = null;
                parameter = tokenContext.GetParameter(contextToken, parameters);

				if (tokenHandler(token, parameter, out processedToken))
				{
					return true;
				}

				processedToken = null;
            }
            processedToken = null;
            return false;
        }

        /// <summary>
        /// Success is judged only by a non-null result, and contexts may be null here.
        /// </summary>
        private static bool ProcessSelfProcessingToken(TokenContextCollection contexts, ISelfProcessingToken token, object[] parameters, out string processedToken)
		{
            processedToken = token.Process(contexts, parameters);
            return processedToken != null;
        }
        
        #endregion Token Processing
    }
}

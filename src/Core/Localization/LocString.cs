/*
 * Wraps one localized string. The key, or its hash, is resolved through an injected lookup
 * delegate to an UnprocessedLocString, and an injected processing delegate turns that, plus
 * optional parameters and token contexts, into the display text. Construction performs the lookup
 * and may process at once; SetParameters, ProcessString and Reload refresh the text later, and
 * every processing pass raises the listener event. Strings the lookup reports as missing get a
 * ***Table-Key*** placeholder instead of being processed.
 */
using System;
using StringTableToBinary;

namespace leash.core.localization
{
    public class LocString
    {
        public delegate UnprocessedLocString GetStringDelegate(string tableName, string key);

        public delegate UnprocessedLocString GetStringFromHashDelegate(string tableName, int keyHash);

        public delegate string ProcessStringDelegate(UnprocessedLocString unprocessedLocString, TokenContextCollection contexts, object[] parameters);

        /// <summary>
        /// Raised after each ProcessString call and whenever ProcessedString is assigned, even when
        /// no text changed.
        /// </summary>
        private event Action StringProcessedEvent;

        /// <summary>
        /// Placed on both sides of TableName-Key to mark missing strings on screen.
        /// </summary>
        public const string kMissingStringAffix = "***";

        private UnprocessedLocString m_UnprocessedString;
        private string m_ProcessedString;

        private string m_Key;
        /// <summary>
        /// Lookups always go by hash: the string-key constructor hashes the key with
        /// StringTableToBinaryGlobal.GetHashCode.
        /// </summary>
        private int m_KeyHash;

        private ProcessStringDelegate m_ProcessStringDelegate;
        private GetStringDelegate m_GetStringDelegate;
        private GetStringFromHashDelegate m_GetStringFromHashDelegate;

        private object[] m_Parameters;
        private TokenContextCollection m_TokenContextCollection;

        public string TableName
        {
            // Taken from the fetched string, so it is null when the lookup returned nothing or
            // after ProcessedString was assigned.
            get { return m_UnprocessedString != null ? m_UnprocessedString.TableName : null; }
        }

        public string Key
        {
            // Null only for hash-built instances, which report e.g. "Hash:12345" instead.
            get { return m_Key ?? ("Hash:" + m_KeyHash); }
        }

        public int KeyHash
        {
            get { return m_KeyHash; }
        }

        // The internall unprocessed string. Formatted it if it is a missing string.
        public string UnprocessedString
        {
            // For a missing string in table "UI" with key "title" this gives "UI-title".
            get { return this.m_UnprocessedString == null ? null : (this.m_UnprocessedString.IsMissing ? (TableName + '-' + Key) : m_UnprocessedString.ToString()); }
        }

        // The localized string after processing
        public string ProcessedString
        {
            set
            {
                this.m_ProcessedString = value;
                // Clearing the unprocessed string detaches the instance from its table: later
                // ProcessString calls only raise the event, and Reload does nothing.
                this.m_UnprocessedString = null;
                if (this.StringProcessedEvent != null)
                    this.StringProcessedEvent();
            }

            // Null until the string is processed, found missing or assigned.
            get { return this.m_ProcessedString; }
        }

        // The missing string processed format
        private string MissingStringDisplay
        {
            // Example: table "UI" and key "title" give "***UI-title***".
            get { return kMissingStringAffix + TableName + '-' + Key + kMissingStringAffix; }
        }

        // Convenience property for checking array
        private bool HasParameters
        {
            // Both null and an empty array count as no parameters.
            get { return m_Parameters != null && m_Parameters.Length > 0; }
        }

        // Lazy access
        private TokenContextCollection TokenContextCollection
        {
            get
            {
                if (this.m_TokenContextCollection == null)
                    this.m_TokenContextCollection = new TokenContextCollection();

                return this.m_TokenContextCollection;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the table name is null or empty or any delegate is
        /// null; the key itself is not checked.
        /// </summary>
        public static LocString Create(string tableName, string key, bool processImmediately,
                                        GetStringDelegate getStringDelegate, GetStringFromHashDelegate getStringFromHashDelegate,
                                        ProcessStringDelegate processStringDelegate, params object[] parameters)
        {
            if (string.IsNullOrEmpty(tableName) || getStringDelegate == null || getStringFromHashDelegate == null || processStringDelegate == null)
                return null;
            return new LocString(tableName, key, processImmediately, getStringDelegate, getStringFromHashDelegate, processStringDelegate, parameters);
        }

        public static LocString Create(string tableName, int keyHash, bool processImmediately,
                                        GetStringDelegate getStringDelegate, GetStringFromHashDelegate getStringFromHashDelegate,
                                        ProcessStringDelegate processStringDelegate, params object[] parameters)
        {
            if (string.IsNullOrEmpty(tableName) || getStringDelegate == null || getStringFromHashDelegate == null || processStringDelegate == null)
                return null;
            return new LocString(tableName, keyHash, processImmediately, getStringDelegate, getStringFromHashDelegate, processStringDelegate, parameters);
        }

        private LocString(string tableName, string key, bool processImmediatelyIfShould,
                            GetStringDelegate getStringDelegate, GetStringFromHashDelegate getStringFromHashDelegate, ProcessStringDelegate processStringDelegate,
                            params object[] parameters)
        {
            this.m_Key = key;
            // The key is hashed and then fetched through the hash delegate, the same way the hash
            // constructor fetches.
            this.m_KeyHash = StringTableToBinaryGlobal.GetHashCode(key);

            this.m_GetStringDelegate = getStringDelegate;
            this.m_GetStringFromHashDelegate = getStringFromHashDelegate;

            this.m_ProcessStringDelegate = processStringDelegate;

            GetUnprocessedString(tableName, m_KeyHash);
            // Parameters must be stored before the check below, since HasParameters reads them.
            this.m_Parameters = parameters;

            if (processImmediatelyIfShould)
            {
                // Processing happens now only when asked for and the string either demands it or
                // has parameters. Otherwise ProcessedString stays null until ProcessString runs,
                // unless the lookup marked the string missing.
                if (this.m_UnprocessedString != null && (this.m_UnprocessedString.ShouldProcessImmediately || HasParameters))
                    ProcessString();
            }
        }

        private LocString(string tableName, int keyHash, bool processImmediatelyIfShould,
                            GetStringDelegate getStringDelegate, GetStringFromHashDelegate getStringFromHashDelegate, ProcessStringDelegate processStringDelegate,
                            params object[] parameters)
        {
            // No key string is kept on this path, so Key reports the hash form.
            this.m_KeyHash = keyHash;

            this.m_GetStringDelegate = getStringDelegate;
            this.m_GetStringFromHashDelegate = getStringFromHashDelegate;

            this.m_ProcessStringDelegate = processStringDelegate;

            GetUnprocessedString(tableName, keyHash);
            this.m_Parameters = parameters;

            if (processImmediatelyIfShould)
            {
                if (this.m_UnprocessedString != null && (this.m_UnprocessedString.ShouldProcessImmediately || this.HasParameters))
                    ProcessString();
            }
        }

        public void AddProcessListener(Action callback)
        {
            // Null callbacks are ignored here and in RemoveProcessListener.
            if (callback != null)
                this.StringProcessedEvent += callback;
        }

        public void RemoveProcessListener(Action callback)
        {
            if (callback != null)
                this.StringProcessedEvent -= callback;
        }

        /// <summary>
        /// Sets new parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public void SetParameters(params object[] parameters)
        {
            this.m_Parameters = parameters;
            // Reprocesses at once, so listeners see the new parameter values immediately.
            this.ProcessString();
        }

        /// <summary>
        /// <para>Gathers tokens and filters, drives how the string is processed and go from unprocessed string to processed string.</para>
        /// </summary>
        public void ProcessString()
        {
            // Missing or detached strings are not processed, and their text stays as it was. The
            // field is passed rather than the lazy property, so the contexts argument is null if
            // no context was ever added.
            if (this.m_UnprocessedString != null && !this.m_UnprocessedString.IsMissing)
            {
                string processedString = this.ProcessString(m_UnprocessedString, m_TokenContextCollection, this.m_Parameters);

                // A null result from the processing delegate is shown as the missing placeholder.
                if (processedString != null)
                    this.m_ProcessedString = processedString;
                else
                    this.m_ProcessedString = MissingStringDisplay;
            }

            if (this.StringProcessedEvent != null)
                this.StringProcessedEvent();
        }

        /// <summary>
        /// Reloads the string and reprocesses if already processed
        /// </summary>
        public void Reload()
        {
            if (this.m_UnprocessedString != null)
            {
                // Re-fetches by hash from the table of the current string. A null result leaves
                // nothing to process, and only strings that already have processed text are
                // reprocessed.
                if (this.m_KeyHash != 0)
                    GetUnprocessedString(TableName, this.m_KeyHash);

                if (this.m_UnprocessedString != null && this.m_ProcessedString != null)
                    ProcessString();
            }
        }

        /// <summary>
        /// <para>Add a context for a token or filter key</para>
        /// </summary>
        /// <param name="tokenContext"></param>
        public bool AddTokenContext(TokenContext tokenContext)
        {
            // Creates the collection on first use; the bool comes from the collection.
            return this.TokenContextCollection.AddTokenContext(tokenContext);
        }

        public bool RemoveTokenContext(TokenContext tokenContext)
        {
            // Removal also goes through the lazy property, so it may create an empty collection.
            return this.TokenContextCollection.RemoveTokenContext(tokenContext);
        }

        /// <summary>
        /// <para>Gets the string from the localization manager</para>
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="key"></param>
        private void GetUnprocessedString(string tableName, string key)
        {
            this.m_UnprocessedString = this.GetString(tableName, key);

            if (this.m_UnprocessedString != null && this.m_UnprocessedString.IsMissing)
            {
                this.m_ProcessedString = this.MissingStringDisplay;
            }
        }

        private void GetUnprocessedString(string tableName, int keyHash)
        {
            this.m_UnprocessedString = this.GetString(tableName, keyHash);

            // The placeholder is written at fetch time because ProcessString skips missing strings
            // and would never produce it.
            if (this.m_UnprocessedString != null && this.m_UnprocessedString.IsMissing)
            {
                this.m_ProcessedString = this.MissingStringDisplay;
            }
        }

        // Execution of the processing
        private string ProcessString(UnprocessedLocString unprocessedLocString, TokenContextCollection tokenContextCollection, object[] parameters)
        {
            // Returns null when no processor is set; Create rejects that case, so instances built
            // through it always have a delegate here.
            if (this.m_ProcessStringDelegate != null)
                return this.m_ProcessStringDelegate(unprocessedLocString, tokenContextCollection, parameters);
            return null;
        }

        // Execution of the get string
        private UnprocessedLocString GetString(string tableName, string key)
        {
            if (this.m_GetStringDelegate != null)
                return this.m_GetStringDelegate(tableName, key);
            return null;
        }

        // Execution of the get string
        private UnprocessedLocString GetString(string tableName, int keyHash)
        {
            if (this.m_GetStringFromHashDelegate != null)
                return this.m_GetStringFromHashDelegate(tableName, keyHash);
            return null;
        }
    }
}

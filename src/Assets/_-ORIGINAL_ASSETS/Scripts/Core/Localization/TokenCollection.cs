/*
 * Keeps a registry of token handler delegates, indexed first by token type and then by token key.
 * TokenContext asks it for the handlers of one exact type and then picks one of them by key.
 */
using System;
using System.Collections.Generic;

using leash.core.localization.tokens;

namespace leash.core.localization
{
    public class TokenCollection
    {
        #region Members

        private Dictionary<Type, Dictionary<string, TokenDelegate>> m_TokenHandlers = new Dictionary<Type, Dictionary<string, TokenDelegate>>();

        #endregion Members

        #region Public Methods

        public void Destroy()
        {
            m_TokenHandlers = null;
        }

		/// <summary>
		/// A key may be registered once per token type, and the same key under another type is
		/// allowed. A repeat logs an error and returns false, leaving the first handler in place.
		/// </summary>
		public bool RegisterTokenHandler<T>(string tokenKey, TokenDelegate tokenHandler) where T : IToken
        {
            Type tokenType = typeof(T);
            Dictionary<string, TokenDelegate> tokenHandlers = null;
            if (!m_TokenHandlers.ContainsKey(tokenType))
            {
                tokenHandlers = new Dictionary<string, TokenDelegate>();
                m_TokenHandlers.Add(tokenType, tokenHandlers);
            }
            else
            {
               	tokenHandlers = m_TokenHandlers[tokenType];
               	if (tokenHandlers.ContainsKey(tokenKey))
               	{
					LocUtils.LogError("[TokenCollection.RegisterTokenHandler] Token key is already registered (" + tokenKey + ").");
					return false;
               	}
            }
			tokenHandlers.Add(tokenKey, tokenHandler);

			return true;
        }

		/// <summary>
		/// Null when nothing was registered for exactly this type.
		/// </summary>
		public Dictionary<string, TokenDelegate> GetTokenHandlers(Type type)
		{
			if (!m_TokenHandlers.ContainsKey(type))
			{
				return null;
			}

			return m_TokenHandlers[type];
		}

        /// <summary>
        /// A handler reports success by returning true and setting processedToken; returning false
        /// lets the processor try earlier contexts.
        /// </summary>
        public delegate bool TokenDelegate(IToken token, object parameter, out string processedToken);
        #endregion Public Methods
    }
}

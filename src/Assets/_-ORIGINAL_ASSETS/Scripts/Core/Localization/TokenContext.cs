/*
 * Groups token collections into one layer of handler lookup and chooses the call parameter that a
 * context token receives. StringTableProcessor searches a TokenContextCollection of these from the
 * end, and each context searches its own collections from the end. As a result, the most recently
 * added collection in the most recently added context takes precedence.
 */
using System;
using System.Collections.Generic;

using leash.core.localization.tokens;

namespace leash.core.localization
{
    public class TokenContext
    {
        #region Members
        
        private List<TokenCollection> 	     		m_TokenCollections;

        #endregion Members

        #region Constructor & Destructor

        public TokenContext()
        {
            this.m_TokenCollections = new List<TokenCollection>();
        }

        /// <summary>
        /// A null array gives an empty context, and duplicates inside the array are skipped with a
        /// warning.
        /// </summary>
        public TokenContext(params TokenCollection[] tokenCollections)
        	: this()
        {
        	if (tokenCollections != null)
        	{
				for (int i = 0; i < tokenCollections.Length; ++i)
				{
					this.AddTokenCollection(tokenCollections[i]);
				}
			}
        }

        #endregion Constructor & Destructor

        #region Public Methods

        /// <summary>
        /// Duplicates are found by the list's equality check, which for TokenCollection, having no
        /// Equals of its own, means the same instance.
        /// </summary>
        public bool AddTokenCollection(TokenCollection tokenCollection)
        {
        	if (this.m_TokenCollections.Contains(tokenCollection))
        	{
        		LocUtils.LogWarning("[TokenContext.AddTokenCollection] Can't add a duplicate token collection to token context.");
        	}
        	else
        	{
				this.m_TokenCollections.Add(tokenCollection);
				return true;
			}
        	return false;
        }

        public bool RemoveTokenCollection(TokenCollection tokenCollection)
        {
 			return this.m_TokenCollections.Remove(tokenCollection);
        }

        public TokenCollection.TokenDelegate GetTokenHandler(string tokenKey, Type tokenType)
		{
            // Newest collection first, so a later collection overrides an earlier one's handler
            // for the same key and type.
            for (int index = this.m_TokenCollections.Count - 1; index >= 0; --index)
            {
            	TokenCollection tokenCollection = this.m_TokenCollections[index];

				Dictionary<string, TokenCollection.TokenDelegate> tokenHandlers = tokenCollection.GetTokenHandlers(tokenType);
				if (tokenHandlers == null)
				{
					continue;
				}

				TokenCollection.TokenDelegate tokenHandler;
				if (!tokenHandlers.TryGetValue(tokenKey, out tokenHandler))
				{
					continue;
				}

				return tokenHandler;
            }
            return null;
        }

        /// <summary>
        /// Only tokens implementing IContextParameterToken get a parameter, taken by their
        /// ParameterIndex. With parameters {"a", "b"}, index 1 gives "b", while index 2 logs a
        /// warning and gives null. Other tokens, and a null array, give null.
        /// </summary>
        public virtual object GetParameter(IContextToken token, object[] parameters)
        {
            IContextParameterToken parameterToken = token as IContextParameterToken;
            if (parameterToken != null)
            {
                if (!LocUtils.IsIndexInRange(parameterToken.ParameterIndex, parameters))
                {
                    LocUtils.LogWarning("[TokenContext.GetParameter] Index out of range.");
                }
                else
                {
                	return parameters[parameterToken.ParameterIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// Also destroys every collection it holds, so a collection shared with another context
        /// loses its handlers there too. A second call does nothing because the list is already
        /// null.
        /// </summary>
        public void Destroy()
        {
        	if (this.m_TokenCollections != null)
        	{
				for (int i = 0; i < this.m_TokenCollections.Count; ++i)
				{
					this.m_TokenCollections[i].Destroy();
				}
        		this.m_TokenCollections = null;
			}
        }

        #endregion Public Methods
    }
}

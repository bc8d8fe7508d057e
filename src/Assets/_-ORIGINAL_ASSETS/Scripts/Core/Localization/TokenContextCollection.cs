/*
 * Holds an ordered list of token contexts passed to StringTableProcessor, which searches it from
 * last to first so that later contexts override earlier ones. Null contexts and repeated instances
 * are refused with a warning.
 */
using System;
using System.Collections.Generic;

using leash.core.localization.tokens;

namespace leash.core.localization
{
    public class TokenContextCollection
    {
        #region Members

        private List<TokenContext> m_TokenContexts;

        #endregion Members

        #region Properties

        public List<TokenContext> TokenContexts
        {
            get { return m_TokenContexts; }
        }

        #endregion Properties

        #region Constructor & Descructor

        public TokenContextCollection()
        {
            this.m_TokenContexts = new List<TokenContext>();
        }

        /// <summary>
        /// Each context goes through AddTokenContext, so nulls and repeats in the array are
        /// dropped.
        /// </summary>
        public TokenContextCollection(params TokenContext[] contexts)
            : this()
        {
        	if (contexts != null)
        	{
				for (int i = 0; i < contexts.Length; ++i)
				{
					this.AddTokenContext(contexts[i]);
				}
			}
        }

        #endregion Constructor & Descructor

        #region Public Methods

        public bool AddTokenContext(TokenContext tokenContext)
        {
        	if (tokenContext == null)
        	{
				LocUtils.LogWarning("[TokenCollection.AddTokenContext] Can't add a null token context.");
				return false;
        	}

        	if (this.m_TokenContexts.Contains(tokenContext))
        	{
				LocUtils.LogWarning("[TokenCollection.AddTokenContext] Collection already contains the specified token context.");
				return false;
        	}

			this.m_TokenContexts.Add(tokenContext);
        	return true;
        }

        /// <summary>
        /// Removing a context changes precedence only for that context; the others keep their
        /// relative order.
        /// </summary>
        public bool RemoveTokenContext(TokenContext tokenContext)
        {
			return this.m_TokenContexts.Remove(tokenContext);
        }

        /// <summary>
        /// Destroys each context, and with it that context's token collections, which may also be
        /// shared elsewhere. Afterwards TokenContexts is null.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < this.m_TokenContexts.Count; ++i)
            {
            	this.m_TokenContexts[i].Destroy();
            }
            m_TokenContexts = null;
        }

        #endregion Public Methods
    }
}

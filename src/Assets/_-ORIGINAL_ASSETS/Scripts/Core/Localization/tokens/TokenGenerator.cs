/*
 * Base asset that turns a token's inner text into a token; returning null declines and lets the
 * next generator try.
 */
using UnityEngine;

namespace leash.core.localization.tokens
{
    public abstract class TokenGenerator : ScriptableObject
    {
        #region Public Methods

        public abstract IToken GenerateToken(string token, string tableName);

        #endregion Public Methods
    }
}

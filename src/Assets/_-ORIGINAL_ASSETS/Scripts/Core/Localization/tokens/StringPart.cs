/*
 * Represents literal text between tokens; it renders itself to its own text and ignores contexts
 * and parameters.
 */
namespace leash.core.localization.tokens
{
    public class StringPart : IToken, ISelfProcessingToken
    {
        #region Data Accessors

        protected string m_Value;

        #endregion Data Accessors

        #region Constructor & Destructor

        public StringPart(string text)
        {
            this.m_Value = text;
        }

        #endregion Constructor & Destructor

        #region Public Mehtods

        /// <summary>
        /// Returns null only when the text is null, which makes the processor retry with the global
        /// contexts and then log the token.
        /// </summary>
        public virtual string Process(TokenContextCollection contexts, object[] parameters)
        {
            return this.m_Value;
        }

        public override string ToString()
        {
            return this.m_Value;
        }

        #endregion Public Mehtods
    }
}

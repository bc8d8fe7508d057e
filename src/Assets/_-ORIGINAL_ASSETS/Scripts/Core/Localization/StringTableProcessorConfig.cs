/*
 * Provides a project asset holding the token markers and the ordered list of token generators that
 * StringTableProcessor uses to split entries and build tokens. Instance loads it lazily from
 * Resources at kStringTableProcessorConfigPath and tries again on each access while no asset is
 * found.
 */
using UnityEngine;

namespace leash.core.localization
{
    public class StringTableProcessorConfig : ScriptableObject
    {
        #region Constants

        public const string kStringTableProcessorConfigPath = "Localization/StringTableProcessorConfig";

        #endregion Constants

        #region Configuration

        /// <summary>
        /// Tokenize steps exactly one character past each marker, which matches these one-character
        /// defaults.
        /// </summary>
        [SerializeField]
        private string m_TokenBegin = "{";

        [SerializeField]
        private string m_TokenEnd = "}";

        /// <summary>
        /// Consulted in array order, so an earlier generator that accepts a token's text hides the
        /// later ones.
        /// </summary>
        [SerializeField]
        private tokens.TokenGenerator[] m_TokenGenerators;

        #endregion Configuration

        #region Singleton Management

        private static StringTableProcessorConfig s_Instance;

        public static StringTableProcessorConfig Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = Resources.Load(kStringTableProcessorConfigPath, typeof(StringTableProcessorConfig)) as StringTableProcessorConfig;
                }

                return s_Instance;
            }
        }

        #endregion Singleton Management

        #region Properties

        public string TokenBegin
        {
            get { return m_TokenBegin; }
        }

        public string TokenEnd
        {
            get { return m_TokenEnd; }
        }

        public tokens.TokenGenerator[] TokenGenerators
        {
            get { return m_TokenGenerators; }
        }

        #endregion Properties
    }
}

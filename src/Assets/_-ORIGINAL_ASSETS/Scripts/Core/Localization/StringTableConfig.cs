/*
 * Provides a project asset that lists the string tables and the root directories for their binary
 * and XML forms, read through a lazily loaded singleton. Instance loads the asset from Resources
 * at kStringTableConfigPath on first use. If no asset is found, the field stays null and the load
 * is tried again on each access. The fields are set in the Unity inspector and are read-only to
 * code.
 */
using UnityEngine;

namespace leash.core.localization
{
    public class StringTableConfig : ScriptableObject
    {
        #region Constants

        public const string kStringTableConfigPath = "Localization/StringTableConfig";

        #endregion Constants

        #region Configuration

        [SerializeField]
        private string[] m_StringTables;

        [SerializeField]
        private string m_BinaryStringTableRootDirectory;

        [SerializeField]
        private string m_XMLStringTableRootDirectory;

        #endregion Configuration

        #region Singleton Management

        private static StringTableConfig s_Instance;

        public static StringTableConfig Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    // Unity's overloaded null check also treats a destroyed or unloaded asset as
                    // null, which triggers a fresh load here.
                    s_Instance = Resources.Load(kStringTableConfigPath, typeof(StringTableConfig)) as StringTableConfig;
                }

                return s_Instance;
            }
        }

        #endregion Singleton Management

        #region Properties

        public string[] StringTables
        {
            get { return m_StringTables; }
        }

        public string BinaryStringTableRootDirectory
        {
            get { return m_BinaryStringTableRootDirectory; }
        }

        public string XMLStringTableRootDirectory
        {
            get { return m_XMLStringTableRootDirectory; }
        }

        #endregion Properties
    }
}

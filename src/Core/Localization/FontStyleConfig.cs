/*
 * Editor-authored asset listing named font styles, each mapped to an asset name, plus a font root
 * directory and an SDF asset name. A static instance is loaded lazily from Resources at
 * Localization/FontStyleConfig, and the first entry of the style array serves as the default
 * style.
 */
using System;
using TMPro;
using UnityEngine;

namespace leash.core.localization
{
    // NOTE: FontStyleConfig is referenced by an unassigned variable in the uGUI class.
    // You have to recreate FontStyleConfig and UGUILocalizedFontStyle instances after
    // cleaning the library in order for the data to be preserved correctly.

    public class FontStyleConfig : ScriptableObject
    {
        public const string kFontStyleConfigPath = "Localization/FontStyleConfig";

        [SerializeField]
        private FontStyle[] m_FontStyles;

        [SerializeField]
        private string m_FontAssetRootDirectory;

        [SerializeField]
        private string m_SDFAssetName;

        public FontStyle[] FontStyles
        {
            get { return m_FontStyles; }
        }

        public string FontAssetRootDirectory
        {
            get { return m_FontAssetRootDirectory; }
        }

        public string SDFAssetName
        {
            get { return m_SDFAssetName; }
        }

        private static FontStyleConfig s_Instance;
        public static FontStyleConfig Instance
        {
            get
            {
                // Resources.Load yields null when the asset is absent, so the cache stays null and
                // every later access tries the load again.
                if (s_Instance == null)
                {
                    s_Instance = Resources.Load(kFontStyleConfigPath, typeof(FontStyleConfig)) as FontStyleConfig;
                }
                return s_Instance;
            }
        }

        public FontStyle GetFontStyleByName(string name)
        {
            // Exact, case-sensitive name match; null entries are skipped, the first match wins,
            // and null comes back when none matches.
            return Array.Find(m_FontStyles, fontStyle => fontStyle != null && fontStyle.Name == name);
        }

        public FontStyle GetDefaultFontStyle()
        {
            // The default is positional, so reordering the array in the inspector changes which
            // style is the default.
            return m_FontStyles == null || m_FontStyles.Length <= 0 ? null : m_FontStyles[0];
        }

        [Serializable]
        public class FontStyle
        {
            [SerializeField] private string m_Name;
            [SerializeField] private string m_AssetName;

            public string Name
            {
                get { return m_Name; }
            }

            public string AssetName
            {
                get { return m_AssetName; }
            }
        }
    }
}

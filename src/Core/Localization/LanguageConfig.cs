/*
 * Editor-authored list of supported languages, each carrying a name, a code, font and image
 * sub-directories, a string-table suffix, extra atlas characters and key/text pairs of built-in
 * strings. A lazily loaded Resources instance answers lookups by name or by code. Built-in string
 * lookups fall back to the default language when the requested code is unknown.
 */
using System;
using UnityEngine;

namespace leash.core.localization
{
    // NOTE: This is referenced by an unassigned variable in the uGUI class.
    // You have to recreate LanguageConfig and UGUILocalizedFontStyle instances
    // after cleaning the library in order for the data to be preserved correctly.

    public class LanguageConfig : ScriptableObject
    {
        public const string kLanguageConfigPath = "Localization/LanguageConfig";

        [Serializable]
        public class Language
        {
            [Serializable]
            public class BuiltInString
            {
                [SerializeField]
                private string m_Key;

                /// <summary>
                /// TextArea gives the inspector a multi-line box, 2 to 10 lines tall, for longer
                /// built-in texts.
                /// </summary>
                [TextArea(2, 10)]
                [SerializeField]
                private string m_Text;

                public string Key
                {
                    get { return m_Key; }
                }

                public string Text
                {
                    get { return m_Text; }
                }
            }

            [SerializeField] private string m_Name;
            [SerializeField] private string m_Code;
            [SerializeField] private string m_FontSubDirectory;
            [SerializeField] private string m_ImageSubDirectory;
            [SerializeField] private string m_StringTableSuffix;
            [SerializeField] private string m_AddedAtlasCharacters;
            [SerializeField] private string m_AddedAtlasCharacterValues;
            [SerializeField] private BuiltInString[] m_BuiltInStrings;

            public string Name
            {
                get { return m_Name; }
            }

            public string Code
            {
                get { return m_Code; }
            }

            public string FontSubDirectory
            {
                get { return m_FontSubDirectory; }
            }

            public string ImageSubDirectory
            {
                get { return m_ImageSubDirectory; }
            }

            public string StringTableSuffix
            {
                get { return m_StringTableSuffix; }
            }

            public string AddedAtlasCharacters
            {
                get { return m_AddedAtlasCharacters; }
            }

            public string AddedAtlasCharacterValues
            {
                get { return m_AddedAtlasCharacterValues; }
            }

            public BuiltInString[] BuiltInStrings
            {
                get { return m_BuiltInStrings; }
            }

            public string GetBuiltInString(string key)
            {
                // First entry whose key matches exactly; a null return means the key is absent in
                // this language, and no other language is tried here.
                BuiltInString builtInString = Array.Find(m_BuiltInStrings, s => s.Key == key);
                return builtInString == null ? null : builtInString.Text;
            }
        }

        [SerializeField] private Language[] m_SupportedLanguages;
        /// <summary>
        /// Initial value only: a value serialized in the asset overrides "en".
        /// </summary>
        [SerializeField] private string m_DefaultLanguageCode = "en";

        private static LanguageConfig s_Instance;
        public static LanguageConfig Instance
        {
            get
            {
                // A missing asset leaves the cache null, so later accesses retry the load.
                if (s_Instance == null)
                {
                    s_Instance = Resources.Load(kLanguageConfigPath, typeof(LanguageConfig)) as LanguageConfig;
                }
                return s_Instance;
            }
        }

        public Language[] SupportedLanguages
        {
            get { return m_SupportedLanguages; }
        }

        public string DefaultLanguageCode
        {
            get { return m_DefaultLanguageCode; }
        }

        public Language GetLanguageByName(string name)
        {
            // Exact, case-sensitive match on the display name, skipping null entries; the first
            // match wins, and null comes back when none matches.
            return Array.Find(m_SupportedLanguages, language => language != null && language.Name == name);
        }

        public Language GetLanguageByCode(string code)
        {
            // Codes are compared exactly, so "EN" does not find a language coded "en".
            return Array.Find(m_SupportedLanguages, language => language != null && language.Code == code);
        }

        public Language GetDefaultLanguage()
        {
            // Null when DefaultLanguageCode names no entry in SupportedLanguages.
            return GetLanguageByCode(m_DefaultLanguageCode);
        }

        public string GetBuiltInString(string key, string languageCode)
        {
            // Example: with default "en", asking for code "xx" finds no language, so the key is
            // looked up in "en". A key missing from the chosen language yields null rather than
            // falling back further.
            Language language = GetLanguageByCode(languageCode);
            if (language == null)
            {
                language = GetDefaultLanguage();
            }

            return language.GetBuiltInString(key);
        }
    }
}

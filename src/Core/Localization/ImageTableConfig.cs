/*
 * Editor-authored asset holding a master list of image names and one table per language that pairs
 * each image name with a per-language image name. OnValidate keeps every table aligned with the
 * master list. Runtime lookups go through a lazily loaded Resources instance: first a table by
 * language, then an entry by image name.
 */
using System;
using UnityEngine;

namespace leash.core.localization
{
    public class ImageTableConfig : ScriptableObject
    {
        public const string kImageTableConfigPath = "Localization/ImageTableConfig";

        [Serializable]
        public class ImageLocalization
        {
            /// <summary>
            /// Hidden in the inspector because OnValidate overwrites it from the master list.
            /// </summary>
            [SerializeField]
            [HideInInspector]
            private string m_ImageName;

            [SerializeField]
            private string m_LocalizedImageName;

            public string ImageName
            {
                get { return m_ImageName; }
            }

            public void SetImageName(string name)
            {
                m_ImageName = name;
            }

            public string LocalizedImageName
            {
                get { return m_LocalizedImageName; }
            }

            public void SetLocalizedImageName(string name)
            {
                m_LocalizedImageName = name;
            }
        }

        [Serializable]
        public class ImageLocalizationTable
        {
            [SerializeField]
            private string m_Language;

            [SerializeField]
            private ImageLocalization[] m_ImageLocalizationList;

            public string Language
            {
                get { return m_Language; }
            }

            public ImageLocalization[] ImageLocalizationList
            {
                get { return m_ImageLocalizationList; }
            }

            public void SetImageLocalizationList(ImageLocalization[] list)
            {
                m_ImageLocalizationList = list;
            }

            public ImageLocalization GetImageLocalizationByName(string name)
            {
                // First entry whose ImageName matches exactly; null entries are skipped and null
                // is returned when none matches.
                return Array.Find(m_ImageLocalizationList, image => image != null && image.ImageName == name);
            }
        }

        [SerializeField]
        private string[] m_ImageList;

        [SerializeField]
        private ImageLocalizationTable[] m_ImageLocalizationTables;

        [SerializeField]
        private string m_LocalizedImageRootDirectory;

        private static ImageTableConfig s_Instance;
        public static ImageTableConfig Instance
        {
            get
            {
                // A missing asset leaves the cache null, so later accesses retry Resources.Load.
                if (s_Instance == null)
                {
                    s_Instance = Resources.Load(kImageTableConfigPath, typeof(ImageTableConfig)) as ImageTableConfig;
                }
                return s_Instance;
            }
        }

        public string LocalizedImageRootDirectory
        {
            get { return m_LocalizedImageRootDirectory; }
        }

        public ImageLocalizationTable[] ImageLocalizationTables
        {
            get { return m_ImageLocalizationTables; }
        }

        public string[] ImageList
        {
            get { return m_ImageList; }
        }

        public ImageLocalizationTable GetImageTableByLanguage(string language)
        {
            // The table's language is lower-cased but the argument is not, so only a lower-case
            // argument can match: "fr" finds a table named "FR", but "FR" finds nothing.
            return Array.Find(m_ImageLocalizationTables, table => table != null && table.Language.ToLower() == language);
        }

        private void OnValidate()
        {
            // Unity calls this in the editor after inspector edits; each table is rebuilt so that
            // it mirrors ImageList entry for entry.
            foreach (var table in m_ImageLocalizationTables)
            {
                var localImageList = table.ImageLocalizationList;
                // Array.Resize keeps existing entries up to the new length, drops extras and pads
                // with nulls, which the loop below replaces with fresh entries; it produces a new
                // array, hence the SetImageLocalizationList call afterwards.
                Array.Resize(ref localImageList, ImageList.Length);

                for (int i = 0; i < ImageList.Length; i++)
                {
                    if (localImageList[i] == null)
                    {
                        localImageList[i] = new ImageLocalization();
                    }

                    localImageList[i].SetImageName(ImageList[i]);
                    // The localized name is always regenerated, e.g. image "logo" in table "fr"
                    // becomes "logo_fr", so hand edits to it do not survive validation.
                    localImageList[i].SetLocalizedImageName(ImageList[i] + "_" + table.Language);
                }

                table.SetImageLocalizationList(localImageList);
            }
        }
    }
}

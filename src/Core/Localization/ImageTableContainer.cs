/*
 * Runtime cache from image name to loaded localized texture: setters add or replace entries and
 * ReleaseImageTable empties the cache. A lookup for a name never set logs a warning and returns
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace leash.core.localization
{
    public class ImageTableContainer
    {
        private Dictionary<string, Texture> m_ImageLocalizationTable = new Dictionary<string, Texture>();

        public Texture GetLocalizedImageTexture(string imageName)
        {
            Texture texture;
            if (m_ImageLocalizationTable.TryGetValue(imageName, out texture))
            {
                return texture;
            }
            LocUtils.LogWarning("[LocManager.GetLocalizedImage] Couldn't find localized texture for image (" + imageName + ").");
            return null;
        }

        public void SetLocalizedImageTexture(string imageName, Texture texture)
        {
            m_ImageLocalizationTable[imageName] = texture;
        }

        public void ReleaseImageTable()
        {
            // Drops only the references; the textures themselves are not destroyed here.
            m_ImageLocalizationTable.Clear();
        }
    }
}

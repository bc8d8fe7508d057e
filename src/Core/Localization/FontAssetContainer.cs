/*
 * Holds one TextMeshPro font asset and a map from font-style name to material, filled by callers
 * through the setters and emptied together by ReleaseFontAssets. Looking up a style that was never
 * set logs a warning and returns null instead of throwing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace leash.core.localization
{
    public class FontAssetContainer
    {
        private TMP_FontAsset m_FontAsset;
        private Dictionary<string, Material> m_FontMaterials = new Dictionary<string, Material>();

        public TMP_FontAsset GetFontAsset()
        {
            return m_FontAsset;
        }

        public void SetFontAsset(TMP_FontAsset font)
        {
            m_FontAsset = font;
        }

        public Material GetFontStyleMaterial(string fontStyle)
        {
            Material material;
            if (m_FontMaterials.TryGetValue(fontStyle, out material))
            {
                return material;
            }
            LocUtils.LogWarning("[LocManager.GetFontStyleMaterial] Couldn't find material for font style (" + fontStyle + ").");
            return null;
        }

        public void SetFontStyleMaterial(string fontStyle, Material material)
        {
            // Indexer assignment adds or overwrites, so setting the same style twice keeps the
            // last material.
            m_FontMaterials[fontStyle] = material;
        }

        public void ReleaseFontAssets()
        {
            m_FontAsset = null;
            m_FontMaterials.Clear();
        }
    }
}

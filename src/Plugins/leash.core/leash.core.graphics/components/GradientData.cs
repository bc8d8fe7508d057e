/*
 * Asset holding a gradient with a source and a gradient texture.
 */
using UnityEngine;

namespace leash.core.graphics
{
    public class GradientData : ScriptableObject
    {
        public Gradient Gradient;
        public Texture2D SourceTexture;
        public Texture2D GradientTexture;
    }
}

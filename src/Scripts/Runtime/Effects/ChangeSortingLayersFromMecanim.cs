/*
 * Mecanim art trigger that, when an effect name fires, switches the renderer at that index in
 * Meshes to the sorting layer at the same index of SortingLayerNames.
 */
using leash.core.logging;

using System.Collections;

using UnityEngine;

namespace leash.game.effects
{
    public class ChangeSortingLayersFromMecanim : ArtTriggerFromMecanimBase
    {
        public Renderer[] Meshes;
        public string[] SortingLayerNames;
        /// <summary>
        /// The base Start calls this only after its own checks pass. It further requires
        /// SortingLayerNames to match EffectNames in length and to hold no empty names, and clears
        /// m_IsSafe otherwise.
        /// </summary>
        protected override void Setup()
        {
            base.Setup();
            if (EffectNames.Length == SortingLayerNames.Length && m_IsSafe == true)
            {
                m_IsSafe = true;

                for (int i = 0; i < SortingLayerNames.Length; i++)
                {
                    if (SortingLayerNames[i] == string.Empty)
                    {
                        Log.Error("Start", "Null Field (SortingLayerNames) in Art Trigger From Mecanim");
                        m_IsSafe = false;
                    }
                }
            }
            else
            {
                m_IsSafe = false;
                Log.Error("Start", "The length of Art Objects does not Match the Length of Names");
            }
        }

        protected override IList GetArtObjects()
        {
            return Meshes;
        }

        protected override void ArtTriggerEvent(int i, ArtEventType eventType)
        {
            // The event type is ignored; any trigger applies the layer.
            Meshes[i].sortingLayerName = SortingLayerNames[i];
        }
    }
}

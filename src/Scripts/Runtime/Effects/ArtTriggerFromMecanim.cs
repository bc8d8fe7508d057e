/*
 * Abstract base for components that turn named Mecanim-triggered events into actions on an
 * inspector-assigned list of art objects. Start checks that EffectNames and the subclass's art
 * objects match one to one, with no nulls and no empty names. Only then does ActivateTrigger
 * forward calls. Subclasses supply the list, the action for each index and an optional Setup.
 */
using leash.core.behaviour;
using leash.core.logging;

using System;
using System.Collections;

using UnityEngine;

namespace leash.game.effects
{
    /// <summary>
    /// This MonoBehaviour takes string parameters from triggered events in Mecanim graphs
    /// and forwards them to the art objects whose effect names match.
    /// Prerequisites: Event Object must exist in the animator's components.
    /// Parameters: Event String, Art Event Type
    /// </summary>
    public abstract class ArtTriggerFromMecanimBase : BaseBehaviour
    {
        /// <summary>
        /// Set by Start's checks; while it is false, ActivateTrigger ignores every call. Subclasses
        /// may clear it in Setup.
        /// </summary>
        protected bool m_IsSafe = false;

        protected ArtTriggerFromMecanimBase() : base(LogGroups.Animation, "ArtTriggersFromMecanim")
        {
        }
        
        /// <summary>
        /// Parallel to GetArtObjects: name i selects art object i.
        /// </summary>
        public string[] EffectNames;

        /// <summary>
        /// Every index whose name matches fires, so a name listed twice triggers both of its
        /// objects.
        /// </summary>
        public void ActivateTrigger(string stringName, ArtEventType eventType)
        {
            if (m_IsSafe == true)
            {
                for (int i = 0; i < EffectNames.Length; i++)
                {
                    if (EffectNames[i] == stringName)
                    {
                        ArtTriggerEvent(i, eventType);
                    }
                }
            }
        }

        protected abstract IList GetArtObjects();
        protected abstract void ArtTriggerEvent(int index, ArtEventType eventType);

        protected virtual void Setup()
        {
        }

        void Start()
        {
            IList ArtObjects = GetArtObjects();

            if (EffectNames.Length == 0)
            {
                Log.Warning("Start","No Strings listed to catch Mecanim events");
            }

            if (EffectNames.Length == ArtObjects.Count)
            {
                m_IsSafe = true;

                for (int i = 0; i < ArtObjects.Count; i++)
                {
                    if (ArtObjects[i] == null)
                    {
                        m_IsSafe = false;
                        Log.Error("Start", "Null Field in Art Trigger From Mecanim");
                    }
                }

                // Setup runs before the empty-name scan below, so it can run even when that scan
                // then turns triggering off.
                if (m_IsSafe == true)
                {
                    Setup();
                }
            }
            else
            {
                m_IsSafe = false;
                Log.Error("Start","The length of Art Objects does not Match the Length of Names");
            }

            for (int i = 0; i < EffectNames.Length; i++)
            {
                if (EffectNames[i] == string.Empty)
                {
                    m_IsSafe = false;

                    Log.Error("Start","Effect Names has an empty string");
                }
            }
        }
    }
}

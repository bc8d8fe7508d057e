using leash.core.logging;

using System.Collections;

using UnityEngine;

namespace leash.game.effects
{
    /// <summary>
    /// Use this script to play or stop the particle system
    /// Add to the Animator GameObject
    /// Add Trigger into animation graph, pass string of the effect and the type of event.
    /// </summary>
    public class EnableParticlesFromMecanim : ArtTriggerFromMecanimBase
    {
        public ParticleSystem[] Particles;

        protected override IList GetArtObjects()
        {
            return Particles;
        }

        /// <summary>
        /// Runs only after Start's checks pass. It stops every system so each plays only when
        /// triggered.
        /// </summary>
        protected override void Setup()
        {
            for (int i = 0; i < Particles.Length; i++)
            {
                if (Particles[i] != null)
                {
                    Particles[i].Stop();
                }
            }
        }

        protected override void ArtTriggerEvent(int i, ArtEventType eventType)
        {
            // Only Enable and Disable act; any other event type is ignored.
            if (eventType == ArtEventType.Enable)
            {
                Particles[i].Play();
            }
            if (eventType == ArtEventType.Disable)
            {
                Particles[i].Stop();
            }
        }
    }
}

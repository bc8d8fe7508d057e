/*
 * Temporarily hides the particle systems under this object and restores them later. Hiding records
 * and deactivates each system that is playing. Showing reactivates every recorded object and
 * clears the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPopupParticleHider : MonoBehaviour 
{
    List<GameObject> m_HiddenParticleObjects;

    public void HidePopup(bool bHide)
    {
        if (bHide)
        {
            // Passing false leaves out inactive children. Repeated hides add to the same list, so
            // a single show restores all of them; a show with nothing recorded does nothing.
            ParticleSystem[] particles = this.GetComponentsInChildren<ParticleSystem>(false);
            if (m_HiddenParticleObjects == null)
            {
                m_HiddenParticleObjects = new List<GameObject>();
            }

            foreach (ParticleSystem particle in particles)
            {
                if (particle.isPlaying)
                {
                    m_HiddenParticleObjects.Add(particle.gameObject);
                    particle.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            if (m_HiddenParticleObjects != null)
            {
                foreach (GameObject obj in m_HiddenParticleObjects)
                {
                    UIGlobal.setActiveSafe(obj, true);
                }

                m_HiddenParticleObjects = null;
            }
        }
    }

}

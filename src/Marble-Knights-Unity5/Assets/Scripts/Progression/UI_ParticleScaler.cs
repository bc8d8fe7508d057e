/*
 * Multiplies the start size of every child particle system once, at Start, by this object's world
 * scale.
 */
using UnityEngine;

public class UIParticleScaler : MonoBehaviour
{
    float m_Scale;

	void Start ()
    {
        // Dividing by sqrt(3) makes a uniform scale map to itself: a lossy scale of (2,2,2) has
        // magnitude sqrt(12), and sqrt(12)/sqrt(3) = 2.
        m_Scale = this.transform.lossyScale.magnitude / Mathf.Sqrt(3f);

        ParticleSystem[] particles = this.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem particle in particles)
        {
            AdjustScale(particle);
        }
	}
	
    void AdjustScale(ParticleSystem particles)
    {
        if (particles != null)
        {
            particles.startSize *= m_Scale;
        }
    }

}

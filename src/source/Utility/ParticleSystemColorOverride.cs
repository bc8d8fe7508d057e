/*
 * Sets one start color on a list of particle systems and skips null entries. TrySetColor does
 * nothing when the object or this component is absent.
 */
using UnityEngine;

public class ParticleSystemColorOverride : MonoBehaviour
{
	public ParticleSystem[] m_ParticleSystems;

	public void SetStartColor(Color startColor)
	{
		foreach (var particleSystem in m_ParticleSystems)
		{
			if (particleSystem != null)
			{
				particleSystem.startColor = startColor;
			}
		}
	}

	public static void TrySetColor(GameObject psObject, Color color)
	{
		if (psObject != null)
		{
			ParticleSystemColorOverride psColorOverride = psObject.GetComponent<ParticleSystemColorOverride>();
			if (psColorOverride != null)
			{
				psColorOverride.SetStartColor(color);
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// While the object it is attached to lives, the particle systems outside that object are hidden (their
/// renderers are off), so that no effect of the scene shows through a popup such as the coin store.
/// They show again when the object is destroyed.
/// </summary>
public class DisableParticleSystems : MonoBehaviour
{
	private List<Renderer> m_HiddenRenderers = new List<Renderer>();

	public static DisableParticleSystems Attach(GameObject go)
	{
		if (go == null)
		{
			return null;
		}

		DisableParticleSystems component = go.GetComponent<DisableParticleSystems>();
		if (component == null)
		{
			component = go.AddComponent<DisableParticleSystems>();
		}
		return component;
	}

	private void Start()
	{
		foreach (ParticleSystem particles in FindObjectsOfType<ParticleSystem>())
		{
			if (particles.transform.IsChildOf(transform))
			{
				continue;
			}

			Renderer particleRenderer = particles.GetComponent<Renderer>();
			if (particleRenderer != null && particleRenderer.enabled)
			{
				particleRenderer.enabled = false;
				m_HiddenRenderers.Add(particleRenderer);
			}
		}
	}

	private void OnDestroy()
	{
		foreach (Renderer particleRenderer in m_HiddenRenderers)
		{
			if (particleRenderer != null)
			{
				particleRenderer.enabled = true;
			}
		}
		m_HiddenRenderers.Clear();
	}
}

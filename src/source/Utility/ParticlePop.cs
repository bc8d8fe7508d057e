/*
 * Emits a burst from each configured particle system at a given position, tinted with a piece
 * color; systems with a start delay are played later by a coroutine. The particles are emitted at
 * the system's own position and read back through a shared static buffer. Each new particle is
 * then shifted by the offset to the target position and recolored, keeping its original alpha,
 * before being written back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParticlePop : MonoBehaviour
{
	[System.Serializable]
	public class Systems
	{
		public ParticleSystem m_System;
		public int m_Burst = 1;
	}
	
	public List<Systems> m_ParticleSystems;

	static ParticleSystem.Particle[] s_Particles = new ParticleSystem.Particle[1024];

	public void PlayPop(Vector3 position, Color pieceColor)
	{
		foreach (Systems system in m_ParticleSystems)
		{
			if (system.m_System != null)
			{
				if (system.m_System.startDelay > 0.0f)
				{
					StartCoroutine(crPlayDelayed(position, pieceColor, system));
				}
				else
				{
					Play(position, pieceColor, system);
				}
			}
		}
	}
	
	void Play(Vector3 position, Color32 pieceColor, Systems system)
	{
		ParticleSystem particleSystem = system.m_System;
		int burst = system.m_Burst;

		var particlesModule = particleSystem.emission;
		// Turns off the emission module so only the manual Emit burst appears.
		particlesModule.enabled = false;

		particleSystem.Emit(burst);

		ResizeParticlesArrayIfNeeded(particleSystem.particleCount);

		particleSystem.GetParticles(s_Particles);
		// Treats the last burst entries as the new ones: with 10 alive after a burst of 3, indexes
		// 7 to 9 are moved and tinted.
		int lastParticleIndex = particleSystem.particleCount - burst;

		for (int i = 0; i < burst; ++i)
		{
			int index = i + lastParticleIndex;
			s_Particles[index].position = s_Particles[index].position - particleSystem.transform.position + position;

			Color32 color = pieceColor;
			color.a = s_Particles[index].startColor.a;
			s_Particles[index].startColor = color;
		}

		particleSystem.SetParticles(s_Particles, particleSystem.particleCount);
	}

	private static void ResizeParticlesArrayIfNeeded(int particleCount)
	{
		if (particleCount > s_Particles.Length)
		{
			// Grows with 25% headroom; for example, 1100 particles gives 1375 slots. The buffer is
			// shared by all instances and never shrinks.
			s_Particles = new ParticleSystem.Particle[particleCount + particleCount / 4];
		}
	}

	private IEnumerator crPlayDelayed(Vector3 position, Color pieceColor, Systems system)
	{
		yield return new WaitForSeconds(system.m_System.startDelay);
		Play(position, pieceColor, system);
	}
}

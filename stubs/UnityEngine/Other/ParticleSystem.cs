// Stand-in for Unity's UnityEngine.ParticleSystem (holds its settings and emitted particles; simulates and draws nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private readonly List<Particle> m_Particles = new List<Particle>();
		private readonly List<float> m_Born = new List<float>();
		private bool m_Playing;
		private bool m_Paused;
		private float m_PlayStart;
		private bool m_EmissionEnabled = true;

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Color32 startColor { get; set; }
			public float startSize { get; set; }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
		}

		public struct EmissionModule
		{
			internal ParticleSystem m_System;

			public bool enabled
			{
				get { return m_System.m_EmissionEnabled; }
				set { m_System.m_EmissionEnabled = value; }
			}
		}

		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float startDelay { get; set; }
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public int maxParticles { get; set; } = 1000;

		public EmissionModule emission
		{
			get { EmissionModule m = new EmissionModule(); m.m_System = this; return m; }
		}

		public bool isPlaying
		{
			get { return m_Playing && !m_Paused && (loop || Time.time - m_PlayStart < duration); }
		}

		public int particleCount
		{
			get { Expire(); return m_Particles.Count; }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (!ps.m_Playing || (!ps.isPlaying && !ps.m_Paused))
				{
					ps.m_PlayStart = Time.time;
				}
				ps.m_Playing = true;
				ps.m_Paused = false;
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Playing = false;
				ps.m_Paused = false;
			}
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Paused = true;
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Particles.Clear();
				ps.m_Born.Clear();
			}
		}

		// Adds count particles at the system's position, as Unity's Emit does.
		public void Emit(int count)
		{
			Expire();
			for (int i = 0; i < count && m_Particles.Count < maxParticles; i++)
			{
				Particle p = new Particle();
				p.position = transform.position;
				p.startColor = startColor;
				p.startSize = startSize;
				p.startLifetime = startLifetime;
				p.remainingLifetime = startLifetime;
				m_Particles.Add(p);
				m_Born.Add(Time.time);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			Expire();
			int n = Math.Min(particles.Length, m_Particles.Count);
			for (int i = 0; i < n; i++)
			{
				Particle p = m_Particles[i];
				p.remainingLifetime = Math.Max(0f, p.startLifetime - (Time.time - m_Born[i]));
				particles[i] = p;
			}
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			Expire();
			int n = Math.Min(size, particles.Length);
			List<float> born = new List<float>();
			for (int i = 0; i < n; i++)
			{
				born.Add(i < m_Born.Count ? m_Born[i] : Time.time);
			}
			m_Particles.Clear();
			m_Born.Clear();
			for (int i = 0; i < n; i++)
			{
				m_Particles.Add(particles[i]);
				m_Born.Add(born[i]);
			}
		}

		private void Expire()
		{
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				if (Time.time - m_Born[i] >= m_Particles[i].startLifetime)
				{
					m_Particles.RemoveAt(i);
					m_Born.RemoveAt(i);
				}
			}
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren || gameObject == null)
			{
				return new ParticleSystem[] { this };
			}
			return GetComponentsInChildren<ParticleSystem>(true);
		}
	}
}

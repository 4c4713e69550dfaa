// Stand-in for the game engine's particle components (4.x scripting API), the current ParticleSystem and
// the legacy ParticleEmitter/ParticleAnimator/ParticleRenderer. Nothing is simulated or drawn: particles
// only count as alive for their lifetime in game time after they are emitted, so effects end.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }

			public Vector3 velocity { get; set; }

			public float lifetime { get; set; }

			public float startLifetime { get; set; }
		}

		private List<Particle> m_Particles = new List<Particle>();
		private List<float> m_Born = new List<float>();
		private float m_PlayTime;
		private bool m_Playing;
		private bool m_Paused;

		public float startLifetime { get; set; } = 5f;

		public float duration { get; set; } = 5f;

		public bool loop { get; set; } = true;

		public bool enableEmission { get; set; } = true;

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !loop && Time.time - m_PlayTime > duration) m_Playing = false;
				return m_Playing && !m_Paused;
			}
		}

		public int particleCount
		{
			get
			{
				for (int i = m_Particles.Count - 1; i >= 0; i--)
				{
					if (Time.time - m_Born[i] >= m_Particles[i].startLifetime)
					{
						m_Particles.RemoveAt(i);
						m_Born.RemoveAt(i);
					}
				}
				return m_Particles.Count;
			}
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (withChildren) return GetComponentsInChildren<ParticleSystem>(true);
			return new ParticleSystem[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (!ps.m_Playing) ps.m_PlayTime = Time.time;
				ps.m_Playing = true;
				ps.m_Paused = false;
			}
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Playing = false;
				ps.m_Paused = false;
			}
		}

		public void Pause() { Pause(true); }

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				if (ps.m_Playing) ps.m_Paused = true;
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.m_Particles.Clear();
				ps.m_Born.Clear();
			}
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				if (ps.isPlaying || ps.m_Paused || ps.particleCount > 0) return true;
			return false;
		}

		/// <summary>
		/// Particles start with zero velocity here. Unity gives each emitted particle the system's
		/// start speed along its emission shape.
		/// </summary>
		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Particle p = new Particle();
				p.position = transform.position;
				p.lifetime = startLifetime;
				p.startLifetime = startLifetime;
				Emit(p);
			}
		}

		public void Emit(Particle particle)
		{
			m_Particles.Add(particle);
			m_Born.Add(Time.time);
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particleCount, particles.Length);
			for (int i = 0; i < n; i++)
			{
				Particle p = m_Particles[i];
				p.lifetime = p.startLifetime - (Time.time - m_Born[i]);
				particles[i] = p;
			}
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			m_Born.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
			{
				if (particles[i].lifetime <= 0f) continue;
				m_Particles.Add(particles[i]);
				m_Born.Add(Time.time - (particles[i].startLifetime - particles[i].lifetime));
			}
		}
	}

	// Legacy particle emitter.
	public class ParticleEmitter : Component
	{
		private readonly List<float> m_Deaths = new List<float>();

		public bool enabled { get; set; } = true;

		public bool emit { get; set; } = true;

		public float minEnergy { get; set; } = 3f;

		public float maxEnergy { get; set; } = 3f;

		public float minEmission { get; set; } = 50f;

		public float maxEmission { get; set; } = 50f;

		public int particleCount
		{
			get
			{
				m_Deaths.RemoveAll(t => t <= Time.time);
				return m_Deaths.Count;
			}
		}

		public void Emit() { Emit(Random.Range((int)minEmission, (int)maxEmission + 1)); }

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++) m_Deaths.Add(Time.time + Random.Range(minEnergy, maxEnergy));
		}
	}

	// Legacy particle animator.
	public class ParticleAnimator : Component
	{
		public bool autodestruct { get; set; }
	}
}

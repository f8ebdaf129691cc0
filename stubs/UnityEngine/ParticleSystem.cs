// Stands in for the Unity engine: UnityEngine.ParticleSystem. Nothing is drawn: it keeps its settings, plays
// from creation as play-on-awake systems do, and stops after its duration unless it loops. Emitted particles
// live five seconds.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_Playing = true;
		float m_Time;
		bool m_EmissionEnabled = true;
		/// <summary>
		/// Emission settings are only stored: particles come only from Emit, whereas Unity emits at
		/// this rate over time while playing.
		/// </summary>
		MinMaxCurve m_Rate = new MinMaxCurve(10f);
		readonly List<Particle> m_Particles = new List<Particle>();

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public int maxParticles { get; set; } = 1000;
		public float playbackSpeed { get; set; } = 1f;
		public uint randomSeed { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;

		public bool isPlaying { get { return m_Playing; } }
		public int particleCount { get { return m_Particles.Count; } }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			// Play sets the clock back to zero even on a system that is already playing, where
			// Unity lets it run on unchanged.
			foreach (ParticleSystem ps in Systems(withChildren)) { ps.m_Playing = true; ps.m_Time = 0f; }
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = false;
		}
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Particles.Clear();
		}

		// Moves the system on by t seconds at once, as if that time had passed.
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (restart) { ps.m_Time = 0f; ps.m_Particles.Clear(); ps.m_Playing = true; }
				ps.EngineUpdate(t / (ps.playbackSpeed != 0f ? ps.playbackSpeed : 1f));
			}
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count && m_Particles.Count < maxParticles; i++)
			{
				Particle p = new Particle();
				p.startColor = startColor;
				p.startSize = startSize;
				p.remainingLifetime = 5f;
				// Unlike Unity, particles here never move from this position; EngineUpdate only
				// ages them.
				p.position = transform.position;
				p.randomSeed = (uint)Random.Range(1, int.MaxValue);
				m_Particles.Add(p);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particles.Length, m_Particles.Count);
			for (int i = 0; i < n; i++) particles[i] = m_Particles[i];
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++) m_Particles.Add(particles[i]);
		}

		IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren) return new ParticleSystem[] { this };
			return GetComponentsInChildren<ParticleSystem>(true);
		}

		internal override bool EngineTicks { get { return true; } }
		internal override void EngineUpdate(float deltaTime)
		{
			float dt = deltaTime * playbackSpeed;
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				Particle p = m_Particles[i];
				p.remainingLifetime -= dt;
				if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i);
				else m_Particles[i] = p;
			}
			if (!m_Playing) return;
			m_Time += dt;
			if (!loop && m_Time >= duration) m_Playing = false;
		}

		public struct Particle
		{
			public Vector3 position;
			public Color32 startColor;
			public float startSize;
			public float remainingLifetime;
			public uint randomSeed;
		}

		public struct MinMaxCurve
		{
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system) { m_System = system; }

			public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
			public MinMaxCurve rate { get { return m_System.m_Rate; } set { m_System.m_Rate = value; } }
		}
	}
}

// Stands in for the Unity engine: UnityEngine.AudioSource. No sound: it keeps its settings and whether it is
// playing; a clip that doesn't loop stops after a second.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_PlayTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return m_Playing; } }

		public void Play() { m_Playing = clip != null; m_PlayTime = 0f; }
		public void PlayDelayed(float delay) { Play(); m_PlayTime = -delay; }
		public void Stop() { m_Playing = false; m_Paused = false; }
		public void Pause() { m_Paused = m_Playing; m_Playing = false; }
		public void UnPause() { if (m_Paused) m_Playing = true; m_Paused = false; }

		internal override bool EngineTicks { get { return true; } }
		internal override void EngineUpdate(float deltaTime)
		{
			if (!m_Playing || loop) return;
			m_PlayTime += deltaTime;
			if (m_PlayTime >= 1f) m_Playing = false;
		}
	}
}

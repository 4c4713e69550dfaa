// Stand-in for the game engine's audio types (4.x scripting API): sources and clips hold their settings;
// nothing is heard. A source counts as playing for its clip's length in game time (or until stopped when looping).
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		private float m_Start;
		private bool m_Playing;
		private bool m_Paused;
		private float m_PausedAt;

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		public bool mute { get; set; }

		public float minDistance { get; set; } = 1f;

		public float maxDistance { get; set; } = 500f;

		public AudioRolloffMode rolloffMode { get; set; }

		public float dopplerLevel { get; set; } = 1f;

		public float panLevel { get; set; } = 1f;

		public int priority { get; set; } = 128;

		public float time
		{
			get
			{
				if (m_Paused) return m_PausedAt;
				if (!isPlaying) return 0f;
				// Negative pitch still counts forward here, through Mathf.Abs, whereas the engine
				// plays a clip backwards when its pitch is negative.
				float t = (Time.time - m_Start) * Mathf.Abs(pitch);
				return loop && clip != null && clip.length > 0f ? Mathf.Repeat(t, clip.length) : t;
			}
			set { m_Start = Time.time - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f); }
		}

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !loop && (clip == null || (Time.time - m_Start) * Mathf.Abs(pitch) >= clip.length)) m_Playing = false;
				return m_Playing;
			}
		}

		public void Play()
		{
			if (m_Paused) m_Start = Time.time - m_PausedAt / Mathf.Max(Mathf.Abs(pitch), 0.0001f);
			else m_Start = Time.time;
			m_Paused = false;
			m_Playing = true;
		}

		public void Pause()
		{
			if (!isPlaying) return;
			m_PausedAt = time;
			m_Paused = true;
			m_Playing = false;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}
	}
}

// A stand-in for the game engine's API (UnityEngine.AudioSource, AudioClip, AudioSettings, AudioListener): no sound
// is made. A source keeps clip, volume, pitch, loop and its playback position; the position runs on unscaled time
// x pitch from Play (sound ignores Time.timeScale, as in the engine) and isPlaying stays true until the clip's
// length is reached (never, when looping). A clip is `new AudioClip()` (1 second) or `new AudioClip(name, length)`.
using System;

namespace UnityEngine
{
	public enum AudioSpeakerMode
	{
		Mono = 1,
		Stereo = 2
	}

	public class AudioClip : Object
	{
		// seconds; a placeholder clip lasts 1 second
		public float length = 1f;

		public AudioClip() { }
	}

	public static class AudioSettings
	{
		public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;

		internal static void ResetState()
		{
			speakerMode = AudioSpeakerMode.Stereo;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		AudioClip m_clip;
		float m_pitch = 1f;
		bool m_loop;
		// playing: position = m_offset + (now - m_anchor) x pitch; paused or stopped: position = m_offset
		bool m_playing;
		bool m_paused;
		float m_anchor;
		float m_offset;
		// the ends (unscaled time) of the one-shots still sounding (replaced, never changed in place)
		float[] m_oneShotEnds = new float[0];

		public float volume = 1f;
		public float spatialBlend;
		public bool playOnAwake = true;

		static float Now => Time.unscaledTime;

		public AudioClip clip
		{
			get { return m_clip; }
			set
			{
				// a new clip stops what was playing, as in the engine
				if (!ReferenceEquals(m_clip, value))
				{
					m_playing = false;
					m_paused = false;
					m_offset = 0f;
				}
				m_clip = value;
			}
		}

		public float pitch
		{
			get { return m_pitch; }
			set
			{
				float pos = Position();
				m_pitch = value;
				if (m_playing && !m_paused)
				{
					m_offset = pos;
					m_anchor = Now;
				}
			}
		}

		public bool loop
		{
			get { return m_loop; }
			set
			{
				float pos = Position();
				m_loop = value;
				if (m_playing && !m_paused)
				{
					m_offset = pos;
					m_anchor = Now;
				}
			}
		}

		float ClipLength => m_clip != null ? m_clip.length : 0f;

		// the raw position, unwrapped; also ends playback that reached the clip's end
		float Position()
		{
			if (!m_playing || m_paused) return m_offset;
			float elapsed = Now - m_anchor;
			if (elapsed < 0f) return m_offset;
			float pos = m_offset + elapsed * Math.Abs(m_pitch);
			float len = ClipLength;
			if (len <= 0f)
			{
				m_playing = false;
				m_offset = 0f;
				return 0f;
			}
			if (m_loop) return pos % len;
			if (pos >= len)
			{
				m_playing = false;
				m_offset = 0f;
				return 0f;
			}
			return pos;
		}

		bool OneShotsSounding()
		{
			float now = Now;
			foreach (float end in m_oneShotEnds)
				if (end > now) return true;
			return false;
		}

		public bool isPlaying
		{
			get
			{
				Position();
				return (m_playing && !m_paused) || OneShotsSounding();
			}
		}

		// playback position in seconds
		public float time
		{
			get { return Position(); }
			set
			{
				float len = ClipLength;
				float v = Math.Max(0f, len > 0f ? Math.Min(value, len) : value);
				Position();
				m_offset = v;
				if (m_playing && !m_paused) m_anchor = Now;
			}
		}

		public void Play()
		{
			if (m_clip == null) return;
			// playing again restarts, from a position set while stopped
			float start = m_playing || m_paused ? 0f : m_offset;
			m_playing = true;
			m_paused = false;
			m_offset = start;
			m_anchor = Now;
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_offset = 0f;
			m_oneShotEnds = new float[0];
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
		}
	}
}

// A stand-in for the game engine's API (UnityEngine.AudioSource, AudioClip, AudioSettings, AudioListener): no sound
// is made. A source keeps clip, volume, pitch, loop and its playback position; the position runs on unscaled time
// x pitch from Play (sound ignores Time.timeScale, as in the engine) and isPlaying stays true until the clip's
// length is reached (never, when looping). A clip is `new AudioClip()` (1 second) or `new AudioClip(name, length)`.
using System;

namespace UnityEngine
{
	public enum AudioSpeakerMode
	{
		Raw = 0,
		Mono = 1,
		Stereo = 2,
		Quad = 3,
		Surround = 4,
		Mode5point1 = 5,
		Mode7point1 = 6,
		Prologic = 7
	}

	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loading = 1,
		Loaded = 2,
		Failed = 3
	}

	public class AudioClip : Object
	{
		// seconds; a placeholder clip lasts 1 second
		public float length = 1f;
		public int frequency = 44100;
		public int channels = 2;

		public AudioClip() { }

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		public int samples => (int)Math.Round(length * frequency);
		public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
	}

	public static class AudioSettings
	{
		public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;
		public static int outputSampleRate = 48000;

		// seconds of audio time, which runs with unscaled time
		public static double dspTime => Time.unscaledTime;

		internal static void ResetState()
		{
			speakerMode = AudioSpeakerMode.Stereo;
			outputSampleRate = 48000;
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
		public bool mute;
		public int priority = 128;
		public float spatialBlend;
		public float panStereo;
		public float dopplerLevel = 1f;
		public float spread;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public bool playOnAwake = true;
		public bool ignoreListenerPause;
		public bool ignoreListenerVolume;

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

		public int timeSamples
		{
			get { return m_clip != null ? (int)(time * m_clip.frequency) : 0; }
			set { if (m_clip != null) time = (float)value / m_clip.frequency; }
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

		public void PlayDelayed(float delay)
		{
			Play();
			if (m_playing) m_anchor = Now + Math.Max(0f, delay);
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_offset = 0f;
			m_oneShotEnds = new float[0];
		}

		public void Pause()
		{
			if (!m_playing || m_paused) return;
			m_offset = Position();
			if (m_playing) m_paused = true;
		}

		public void UnPause()
		{
			if (!m_paused) return;
			m_paused = false;
			m_anchor = Now;
		}

		public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			float now = Now;
			float p = Math.Abs(m_pitch);
			float end = p > 0f ? now + clip.length / p : float.PositiveInfinity;
			int n = 0;
			foreach (float e in m_oneShotEnds) if (e > now) n++;
			float[] ends = new float[n + 1];
			int i = 0;
			foreach (float e in m_oneShotEnds) if (e > now) ends[i++] = e;
			ends[n] = end;
			m_oneShotEnds = ends;
		}

		// a temporary object "One shot audio" at the point, playing the clip, destroyed when it ends
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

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

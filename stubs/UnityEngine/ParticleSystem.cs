// A stand-in for the game engine's API (UnityEngine.ParticleSystem): no particles are drawn; the system keeps its
// settings (main, emission) and a plain count of living particles. Its clock runs on scaled time x simulationSpeed
// while playing (and after Stop, until the emitted particles have lived out startLifetime). Continuous emission
// gives rateOverTime particles a second; Emit(n) adds n at once. A non-looping system stops emitting after
// `duration` and stops playing once its particles are gone. playOnAwake: a system that nothing played or stopped
// yet counts as playing from the first time it is looked at.
using System;

namespace UnityEngine
{
	public enum ParticleSystemCurveMode
	{
		Constant = 0,
		TwoConstants = 3
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = 0f;
				constantMax = constant;
			}

			internal float Largest => mode == ParticleSystemCurveMode.TwoConstants ? Math.Max(constantMin, constantMax) : constantMax;
			internal float Average => mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) / 2f : constantMax;

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		// views onto the system's settings, as the engine's modules are
		public struct MainModule
		{
			readonly ParticleSystem m_ps;
			internal MainModule(ParticleSystem ps) { m_ps = ps; }
			public MinMaxCurve startLifetime { get { return m_ps.m_startLifetime; } set { m_ps.Clock(); m_ps.m_startLifetime = value; } }
			public MinMaxCurve startSize { get { return m_ps.m_startSize; } set { m_ps.m_startSize = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_ps;
			internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
			public MinMaxCurve rateOverTime { get { return m_ps.m_rate; } set { m_ps.Clock(); m_ps.m_rate = value; } }
		}

		float m_duration = 5f;
		bool m_loop = true;
		bool m_playOnAwake = true;
		MinMaxCurve m_startLifetime = 5f;
		MinMaxCurve m_startSize = 1f;
		float m_simulationSpeed = 1f;
		bool m_unscaled;
		int m_maxParticles = 1000;
		bool m_emissionEnabled = true;
		MinMaxCurve m_rate = 10f;

		// state: the system's clock (seconds of simulation since the last start), whether it runs
		bool m_touched;
		bool m_playing;
		bool m_paused;
		bool m_clockRunning;
		float m_clock;
		float m_clockRead;
		// simulation seconds during which continuous emission ran; particles born before m_clearedAt are gone
		float m_emitFrom;
		float m_emitUntil = float.PositiveInfinity;
		float m_clearedAt;
		// bursts from Emit: birth time and count (replaced, never changed in place)
		float[] m_burstTimes = new float[0];
		int[] m_burstCounts = new int[0];

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);

		float Now => m_unscaled ? Time.unscaledTime : Time.time;

		// brings the clock up to now and returns it
		float Clock()
		{
			float now = Now;
			if (m_clockRunning && !m_paused) m_clock += (now - m_clockRead) * m_simulationSpeed;
			m_clockRead = now;
			if (m_clockRunning && !m_playing && !m_paused && AliveAt(m_clock) == 0) m_clockRunning = false;
			if (m_playing && !m_loop && m_clock >= m_duration && AliveAt(m_clock) == 0)
			{
				m_playing = false;
				m_clockRunning = false;
			}
			return m_clock;
		}

		void AwakePlay()
		{
			if (m_touched) return;
			m_touched = true;
			if (m_playOnAwake && gameObject != null && gameObject.activeInHierarchy) Start(0f);
		}

		void Start(float at)
		{
			m_clock = at;
			m_clockRead = Now;
			m_playing = true;
			m_paused = false;
			m_clockRunning = true;
			m_emitFrom = 0f;
			m_emitUntil = float.PositiveInfinity;
			m_clearedAt = 0f;
			m_burstTimes = new float[0];
			m_burstCounts = new int[0];
		}

		int AliveAt(float t)
		{
			float life = m_startLifetime.Largest;
			float count = 0f;
			if (m_emissionEnabled)
			{
				float from = Math.Max(Math.Max(m_emitFrom, m_clearedAt), t - life);
				float until = Math.Min(t, m_emitUntil);
				if (!m_loop) until = Math.Min(until, m_duration);
				if (until > from) count += m_rate.Average * (until - from);
			}
			int n = (int)Math.Floor(count + 1e-4f);
			for (int i = 0; i < m_burstTimes.Length; i++)
			{
				if (m_burstTimes[i] >= m_clearedAt && t - m_burstTimes[i] < life) n += m_burstCounts[i];
			}
			return Math.Min(n, m_maxParticles);
		}

		public int particleCount { get { AwakePlay(); return AliveAt(Clock()); } }

		// playback position within the duration
		public float time
		{
			get
			{
				AwakePlay();
				float t = Clock();
				return m_loop ? t % m_duration : Math.Min(t, m_duration);
			}
			set
			{
				AwakePlay();
				Clock();
				m_clock = Math.Max(0f, value);
			}
		}

		public void Play() => Play(true);

		public void Play(bool withChildren)
		{
			m_touched = true;
			Clock();
			if (m_paused)
			{
				m_paused = false;
				m_playing = true;
				m_clockRunning = true;
				m_clockRead = Now;
			}
			else if (!m_playing)
			{
				Start(0f);
			}
			if (withChildren) ForChildren(p => p.Play(false));
		}

		public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			m_touched = true;
			float t = Clock();
			if (m_playing || m_paused)
			{
				m_emitUntil = Math.Min(m_emitUntil, t);
				m_playing = false;
				m_paused = false;
			}
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
			{
				m_clearedAt = t;
				m_clockRunning = false;
			}
			else
			{
				m_clockRunning = AliveAt(t) > 0;
			}
			if (withChildren) ForChildren(p => p.Stop(false, stopBehavior));
		}

		public void Pause(bool withChildren)
		{
			m_touched = true;
			Clock();
			if (m_playing || m_clockRunning) m_paused = true;
			if (withChildren) ForChildren(p => p.Pause(false));
		}

		public void Clear(bool withChildren)
		{
			m_touched = true;
			m_clearedAt = Clock();
			if (withChildren) ForChildren(p => p.Clear(false));
		}

		public void Emit(int count)
		{
			m_touched = true;
			float t = Clock();
			float[] times = new float[m_burstTimes.Length + 1];
			int[] counts = new int[m_burstCounts.Length + 1];
			Array.Copy(m_burstTimes, times, m_burstTimes.Length);
			Array.Copy(m_burstCounts, counts, m_burstCounts.Length);
			times[times.Length - 1] = t;
			counts[counts.Length - 1] = count;
			m_burstTimes = times;
			m_burstCounts = counts;
			if (!m_clockRunning)
			{
				m_clockRunning = true;
				m_clockRead = Now;
			}
		}

		// runs the system forward by t seconds at once and leaves it paused, as the engine does
		public void Simulate(float t) => Simulate(t, true, true, true);

		public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
		{
			m_touched = true;
			float from = restart ? 0f : Clock();
			if (restart || (!m_playing && !m_paused)) Start(from);
			m_clock = from + t;
			m_clockRead = Now;
			m_playing = true;
			m_paused = true;
			m_clockRunning = true;
			if (withChildren) ForChildren(p => p.Simulate(t, false, restart, fixedTimeStep));
		}

		void ForChildren(Action<ParticleSystem> act)
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
			{
				if (!ReferenceEquals(p, this)) act(p);
			}
		}
	}
}

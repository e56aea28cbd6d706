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
		Curve = 1,
		TwoCurves = 2,
		TwoConstants = 3
	}

	public enum ParticleSystemGradientMode
	{
		Color = 0,
		Gradient = 1,
		TwoColors = 2,
		TwoGradients = 3,
		RandomColor = 4
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
		Custom = 2
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;
			public float curveMultiplier;

			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = 0f;
				constantMax = constant;
				curveMultiplier = 1f;
			}

			public MinMaxCurve(float min, float max)
			{
				mode = ParticleSystemCurveMode.TwoConstants;
				constantMin = min;
				constantMax = max;
				curveMultiplier = 1f;
			}

			public float constant
			{
				get { return constantMax; }
				set { constantMax = value; }
			}

			// the value at a point of the curve's 0..1 range (lerp 0..1 between the two constants)
			public float Evaluate(float time, float lerpFactor = 1f)
			{
				if (mode == ParticleSystemCurveMode.TwoConstants) return Mathf.Lerp(constantMin, constantMax, lerpFactor);
				return constantMax;
			}

			internal float Largest => mode == ParticleSystemCurveMode.TwoConstants ? Math.Max(constantMin, constantMax) : constantMax;
			internal float Average => mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) / 2f : constantMax;

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color colorMin;
			public Color colorMax;
			public Gradient gradientMin;
			public Gradient gradientMax;

			public MinMaxGradient(Color color)
			{
				mode = ParticleSystemGradientMode.Color;
				colorMin = Color.black;
				colorMax = color;
				gradientMin = null;
				gradientMax = null;
			}

			public MinMaxGradient(Color min, Color max)
			{
				mode = ParticleSystemGradientMode.TwoColors;
				colorMin = min;
				colorMax = max;
				gradientMin = null;
				gradientMax = null;
			}

			public MinMaxGradient(Gradient gradient)
			{
				mode = ParticleSystemGradientMode.Gradient;
				colorMin = Color.black;
				colorMax = Color.black;
				gradientMin = null;
				gradientMax = gradient;
			}

			public Color color
			{
				get { return colorMax; }
				set { colorMax = value; }
			}

			public Gradient gradient
			{
				get { return gradientMax; }
				set { gradientMax = value; }
			}

			public Color Evaluate(float time)
			{
				if (mode == ParticleSystemGradientMode.Gradient && gradientMax != null) return gradientMax.Evaluate(time);
				return colorMax;
			}

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}

		// views onto the system's settings, as the engine's modules are
		public struct MainModule
		{
			readonly ParticleSystem m_ps;
			internal MainModule(ParticleSystem ps) { m_ps = ps; }

			public float duration { get { return m_ps.m_duration; } set { m_ps.Clock(); m_ps.m_duration = Math.Max(0.05f, value); } }
			public bool loop { get { return m_ps.m_loop; } set { m_ps.Clock(); m_ps.m_loop = value; } }
			public bool playOnAwake { get { return m_ps.m_playOnAwake; } set { m_ps.m_playOnAwake = value; } }
			public MinMaxCurve startDelay { get { return m_ps.m_startDelay; } set { m_ps.m_startDelay = value; } }
			public MinMaxCurve startLifetime { get { return m_ps.m_startLifetime; } set { m_ps.Clock(); m_ps.m_startLifetime = value; } }
			public float startLifetimeMultiplier { get { return m_ps.m_startLifetime.constantMax; } set { m_ps.Clock(); m_ps.m_startLifetime.constantMax = value; } }
			public MinMaxCurve startSpeed { get { return m_ps.m_startSpeed; } set { m_ps.m_startSpeed = value; } }
			public float startSpeedMultiplier { get { return m_ps.m_startSpeed.constantMax; } set { m_ps.m_startSpeed.constantMax = value; } }
			public MinMaxCurve startSize { get { return m_ps.m_startSize; } set { m_ps.m_startSize = value; } }
			public float startSizeMultiplier { get { return m_ps.m_startSize.constantMax; } set { m_ps.m_startSize.constantMax = value; } }
			public MinMaxCurve startRotation { get { return m_ps.m_startRotation; } set { m_ps.m_startRotation = value; } }
			public MinMaxGradient startColor { get { return m_ps.m_startColor; } set { m_ps.m_startColor = value; } }
			public MinMaxCurve gravityModifier { get { return m_ps.m_gravityModifier; } set { m_ps.m_gravityModifier = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return m_ps.m_simulationSpace; } set { m_ps.m_simulationSpace = value; } }
			public float simulationSpeed { get { return m_ps.m_simulationSpeed; } set { m_ps.Clock(); m_ps.m_simulationSpeed = value; } }
			public bool useUnscaledTime { get { return m_ps.m_unscaled; } set { m_ps.Clock(); m_ps.m_unscaled = value; m_ps.m_clockRead = m_ps.Now; } }
			public int maxParticles { get { return m_ps.m_maxParticles; } set { m_ps.m_maxParticles = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_ps;
			internal EmissionModule(ParticleSystem ps) { m_ps = ps; }

			public bool enabled { get { return m_ps.m_emissionEnabled; } set { m_ps.Clock(); m_ps.m_emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return m_ps.m_rate; } set { m_ps.Clock(); m_ps.m_rate = value; } }
			public float rateOverTimeMultiplier { get { return m_ps.m_rate.constantMax; } set { m_ps.Clock(); m_ps.m_rate.constantMax = value; } }
			public MinMaxCurve rateOverDistance { get { return m_ps.m_rateOverDistance; } set { m_ps.m_rateOverDistance = value; } }
		}

		float m_duration = 5f;
		bool m_loop = true;
		bool m_playOnAwake = true;
		MinMaxCurve m_startDelay = 0f;
		MinMaxCurve m_startLifetime = 5f;
		MinMaxCurve m_startSpeed = 5f;
		MinMaxCurve m_startSize = 1f;
		MinMaxCurve m_startRotation = 0f;
		MinMaxGradient m_startColor = Color.white;
		MinMaxCurve m_gravityModifier = 0f;
		ParticleSystemSimulationSpace m_simulationSpace = ParticleSystemSimulationSpace.Local;
		float m_simulationSpeed = 1f;
		bool m_unscaled;
		int m_maxParticles = 1000;
		bool m_emissionEnabled = true;
		MinMaxCurve m_rate = 10f;
		MinMaxCurve m_rateOverDistance = 0f;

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

		public bool isPlaying { get { AwakePlay(); Clock(); return m_playing && !m_paused; } }
		public bool isPaused { get { AwakePlay(); return m_paused; } }
		public bool isStopped { get { AwakePlay(); Clock(); return !m_playing && !m_paused && !m_clockRunning; } }

		public bool isEmitting
		{
			get
			{
				AwakePlay();
				float t = Clock();
				return m_playing && !m_paused && m_emitUntil > t && (m_loop || t < m_duration);
			}
		}

		public int particleCount { get { AwakePlay(); return AliveAt(Clock()); } }

		public bool IsAlive() => IsAlive(true);
		public bool IsAlive(bool withChildren) => isEmitting || particleCount > 0;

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
		public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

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

		public void Pause() => Pause(true);

		public void Pause(bool withChildren)
		{
			m_touched = true;
			Clock();
			if (m_playing || m_clockRunning) m_paused = true;
			if (withChildren) ForChildren(p => p.Pause(false));
		}

		public void Clear() => Clear(true);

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
		public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
		public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);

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

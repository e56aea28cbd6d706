// A stand-in for the game engine's API (UnityEngine.Time): every frame lasts 1/60 s of unscaled time and
// 1/60 s times timeScale of game time, so runs repeat exactly. Inside FixedUpdate, time and deltaTime are
// the fixed step's.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameSeconds = 1f / 60f;

		internal static int s_frameCount;
		internal static double s_time, s_unscaledTime, s_fixedTime;
		internal static float s_deltaTime = FrameSeconds;
		internal static bool s_inFixed;

		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
		// the frame time never varies here, so its smoothed value is the frame time itself
		public static float smoothDeltaTime => s_deltaTime;

		public static float time => (float)(s_inFixed ? s_fixedTime : s_time);
		public static float unscaledTime => (float)s_unscaledTime;

		internal static void BeginFrame()
		{
			s_frameCount++;
			s_deltaTime = FrameSeconds * timeScale;
			s_time += s_deltaTime;
			s_unscaledTime += FrameSeconds;
		}

		internal static void ResetState()
		{
			s_frameCount = 0;
			s_time = s_unscaledTime = s_fixedTime = 0;
			s_deltaTime = FrameSeconds;
			s_inFixed = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}

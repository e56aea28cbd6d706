// A stand-in for the game engine's API (UnityEngine.Light, RenderSettings): lighting and fog settings kept as data.
using System;

namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public float spotAngle = 30f;
		public LightShadows shadows = LightShadows.None;
		public float shadowStrength = 1f;
		public int cullingMask = -1;
	}

	public enum FogMode
	{
		Linear = 1,
		Exponential = 2,
		ExponentialSquared = 3
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static float ambientIntensity = 1f;
		public static bool fog;
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogDensity = 0.01f;
		public static float fogStartDistance;
		public static float fogEndDistance = 300f;
		public static Material skybox;
		public static Light sun;

		// back to the engine's defaults (EngineHost.Reset)
		internal static void ResetState()
		{
			ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
			ambientIntensity = 1f;
			fog = false;
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogMode = FogMode.ExponentialSquared;
			fogDensity = 0.01f;
			fogStartDistance = 0f;
			fogEndDistance = 300f;
			skybox = null;
			sun = null;
		}
	}
}

// A stand-in for the game engine's API (UnityEngine.Light, RenderSettings): lighting and fog settings kept as data.
using System;

namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogEndDistance = 300f;
		public static Material skybox;

		// back to the engine's defaults (EngineHost.Reset)
		internal static void ResetState()
		{
			ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogEndDistance = 300f;
			skybox = null;
		}
	}
}

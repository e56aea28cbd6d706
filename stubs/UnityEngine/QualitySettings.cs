// A stand-in for the game engine's API (UnityEngine.QualitySettings, ShadowResolution): records the
// settings the game makes; nothing is rendered.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
		public static int masterTextureLimit { get; set; }

		internal static void ResetState()
		{
			vSyncCount = 1;
			shadowResolution = ShadowResolution.Medium;
			masterTextureLimit = 0;
		}
	}

	public enum ShadowResolution
	{
		Low = 0,
		Medium = 1,
		High = 2,
	}
}

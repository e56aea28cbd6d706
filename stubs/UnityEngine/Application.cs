// A stand-in for the game engine's API (UnityEngine.Application and RuntimePlatform): a desktop Linux
// player; Quit asks the host to stop (EngineHost.QuitRequested).
namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor => false;
		public static bool isMobilePlatform => false;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string version => "1.0";
		public static string persistentDataPath => EngineHost.PersistentDataPath;

		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		public static void Quit() => EngineHost.QuitRequested = true;

		internal static void ResetState()
		{
			runInBackground = false;
			targetFrameRate = -1;
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer = 13,
		PS4 = 25,
		XboxOne = 27,
		Switch = 32,
	}
}

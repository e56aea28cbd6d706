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
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17,
		WSAPlayerX86 = 18,
		WSAPlayerX64 = 19,
		WSAPlayerARM = 20,
		PS4 = 25,
		XboxOne = 27,
		tvOS = 31,
		Switch = 32,
		Stadia = 34,
		GameCoreXboxSeries = 36,
		GameCoreXboxOne = 37,
		PS5 = 38,
	}
}

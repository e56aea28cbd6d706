// A stand-in for the game engine's API (UnityEngine.Debug): the log is quiet.
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { }
		public static void LogError(object message) { }
	}
}

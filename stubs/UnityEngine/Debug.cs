// A stand-in for the game engine's API (UnityEngine.Debug): the log is quiet unless EngineHost.Verbose is
// set, then it goes to Console.Error.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Write("", message);
		public static void LogError(object message) => Write("error: ", message);

		static void Write(string kind, object message)
		{
			if (EngineHost.Verbose) Console.Error.WriteLine(kind + (message ?? "Null"));
		}
	}
}

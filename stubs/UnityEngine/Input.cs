// A stand-in for the game engine's API (UnityEngine.Input): key states that the host sets through EngineHost.SetKey,
// latched at the start of each frame: GetKeyDown is true in the first frame a key is held. No joystick is
// connected, so every axis rests at 0.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_live = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_pressedSince = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

		internal static void Set(KeyCode key, bool down)
		{
			if (down)
			{
				s_live.Add(key);
				s_pressedSince.Add(key);
			}
			else s_live.Remove(key);
		}

		internal static void BeginFrame()
		{
			var held = new HashSet<KeyCode>(s_live);
			held.UnionWith(s_pressedSince);
			s_pressedSince.Clear();
			s_down.Clear();
			foreach (KeyCode k in held)
				if (!s_held.Contains(k)) s_down.Add(k);
			s_held = held;
		}

		internal static void ResetState()
		{
			s_live.Clear();
			s_pressedSince.Clear();
			s_held.Clear();
			s_down.Clear();
		}

		public static bool GetKey(KeyCode key) => s_held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
		public static bool anyKeyDown => s_down.Count > 0;
		public static float GetAxisRaw(string axisName) => 0f;

		public static string[] GetJoystickNames() => new string[0];
	}
}

// A stand-in for the game engine's API (UnityEngine.Input): key and axis states that the host sets through
// EngineHost.SetKey / SetAxis. Key states are latched at the start of each frame: GetKeyDown is true in the
// first frame a key is held, GetKeyUp in the first frame after it is let go. No joystick is connected.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_live = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_pressedSince = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

		internal static void Set(KeyCode key, bool down)
		{
			if (down)
			{
				s_live.Add(key);
				s_pressedSince.Add(key);
			}
			else s_live.Remove(key);
		}

		internal static void SetAxis(string axisName, float value) => s_axes[axisName] = value;

		internal static void BeginFrame()
		{
			var held = new HashSet<KeyCode>(s_live);
			held.UnionWith(s_pressedSince);
			s_pressedSince.Clear();
			s_down.Clear();
			s_up.Clear();
			foreach (KeyCode k in held)
				if (!s_held.Contains(k)) s_down.Add(k);
			foreach (KeyCode k in s_held)
				if (!held.Contains(k)) s_up.Add(k);
			s_held = held;
		}

		internal static void ResetState()
		{
			s_live.Clear();
			s_pressedSince.Clear();
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
			s_axes.Clear();
		}

		public static bool GetKey(KeyCode key) => s_held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);

		public static bool anyKey => s_held.Count > 0;
		public static bool anyKeyDown => s_down.Count > 0;

		public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out float v) ? v : 0f;
		public static float GetAxisRaw(string axisName) => s_axes.TryGetValue(axisName, out float v) ? v : 0f;

		public static string[] GetJoystickNames() => new string[0];
	}
}

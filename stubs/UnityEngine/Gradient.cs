// A stand-in for the game engine's API (UnityEngine.Gradient, GradientColorKey, GradientAlphaKey): colour and alpha
// keys over 0..1, evaluated with the engine's blend or fixed rule.
using System;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public class Gradient
	{
		GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_colorKeys.Clone(); }
			set { m_colorKeys = Sorted(value); }
		}

		static GradientColorKey[] Sorted(GradientColorKey[] keys)
		{
			var k = (GradientColorKey[])(keys ?? new GradientColorKey[0]).Clone();
			Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
			return k;
		}
	}
}

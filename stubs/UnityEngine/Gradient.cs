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

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public enum GradientMode
	{
		Blend = 0,
		Fixed = 1
	}

	public class Gradient
	{
		GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode = GradientMode.Blend;

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_colorKeys.Clone(); }
			set { m_colorKeys = Sorted(value); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_alphaKeys.Clone(); }
			set { m_alphaKeys = Sorted(value); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		static GradientColorKey[] Sorted(GradientColorKey[] keys)
		{
			var k = (GradientColorKey[])(keys ?? new GradientColorKey[0]).Clone();
			Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
			return k;
		}

		static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
		{
			var k = (GradientAlphaKey[])(keys ?? new GradientAlphaKey[0]).Clone();
			Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
			return k;
		}

		public Color Evaluate(float time)
		{
			time = Mathf.Clamp01(time);
			Color c = Color.white;
			int n = m_colorKeys.Length;
			if (n > 0)
			{
				if (time <= m_colorKeys[0].time) c = m_colorKeys[0].color;
				else if (time >= m_colorKeys[n - 1].time) c = m_colorKeys[n - 1].color;
				else
				{
					for (int i = 0; i < n - 1; i++)
					{
						GradientColorKey a = m_colorKeys[i], b = m_colorKeys[i + 1];
						if (time >= a.time && time <= b.time)
						{
							if (mode == GradientMode.Fixed) c = b.color;
							else c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f);
							break;
						}
					}
				}
			}
			float alpha = 1f;
			int m = m_alphaKeys.Length;
			if (m > 0)
			{
				if (time <= m_alphaKeys[0].time) alpha = m_alphaKeys[0].alpha;
				else if (time >= m_alphaKeys[m - 1].time) alpha = m_alphaKeys[m - 1].alpha;
				else
				{
					for (int i = 0; i < m - 1; i++)
					{
						GradientAlphaKey a = m_alphaKeys[i], b = m_alphaKeys[i + 1];
						if (time >= a.time && time <= b.time)
						{
							if (mode == GradientMode.Fixed) alpha = b.alpha;
							else alpha = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 0f);
							break;
						}
					}
				}
			}
			c.a = alpha;
			return c;
		}
	}
}

// A stand-in for the game engine's API (UnityEngine.Texture, Texture2D, RenderTexture, Sprite): sizes and settings,
// no pixels are drawn. A blank placeholder texture is 100x100; a blank placeholder sprite covers a 100x100 pixel
// rect at 100 pixels per unit (one world unit square) with its pivot in the centre.
using System;

namespace UnityEngine
{
	public enum FilterMode
	{
		Bilinear = 1
	}

	public class Texture : Object
	{
		internal int m_width = 100;
		internal int m_height = 100;

		public FilterMode filterMode = FilterMode.Bilinear;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
	}

	public class Texture2D : Texture
	{
		// the pixels as set (SetPixel) and as last uploaded (Apply); a new texture is opaque white
		Color[] m_pixels;
		Color[] m_applied;

		public Texture2D() { }

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		Color[] Pixels
		{
			get
			{
				if (m_pixels == null || m_pixels.Length != m_width * m_height)
				{
					m_pixels = new Color[m_width * m_height];
					for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = Color.white;
				}
				return m_pixels;
			}
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			Color[] p = (Color[])Pixels.Clone();
			p[y * m_width + x] = color;
			m_pixels = p;
		}

		// hands the set pixels to the (absent) GPU copy
		public void Apply() { m_applied = (Color[])Pixels.Clone(); }
	}

	public class RenderTexture : Texture
	{
		public int depth;

		public RenderTexture() { }

		public RenderTexture(int width, int height, int depth)
		{
			m_width = width;
			m_height = height;
			this.depth = depth;
		}
	}

	public class Sprite : Object
	{
		Texture2D m_texture;
		Rect m_rect = new Rect(0f, 0f, 100f, 100f);
		Vector2 m_pivot = new Vector2(50f, 50f);
		float m_pixelsPerUnit = 100f;
		public Rect rect => m_rect;
		// in pixels, from the rect's lower left corner
		public Vector2 pivot => m_pivot;
		public float pixelsPerUnit => m_pixelsPerUnit;

		// the sprite's box in its own space (world units), the pivot at the origin
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_rect.width / m_pixelsPerUnit, m_rect.height / m_pixelsPerUnit, 0.2f);
				Vector3 center = new Vector3((m_rect.width / 2f - m_pivot.x) / m_pixelsPerUnit, (m_rect.height / 2f - m_pivot.y) / m_pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		// pivot is normalized (0..1) within the rect, as the engine takes it
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite s = new Sprite();
			s.m_texture = texture;
			s.m_rect = rect;
			s.m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_pixelsPerUnit = pixelsPerUnit;
			if (texture != null) s.name = texture.name;
			return s;
		}
	}
}

// A stand-in for the game engine's API (UnityEngine.Renderer and its kinds): data holders, no drawing.
// Reading `material`/`materials` gives this renderer its own copies of the shared materials, as the engine does.
// `bounds` is the world box of the drawn shape: the sprite's box for a SpriteRenderer, the text's box for a
// TextMesh, a unit cube for other meshes; `isVisible` is true when an enabled camera sees that box.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_enabled = true;
		Material[] m_shared;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public int sortingOrder;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

		internal virtual string DefaultMaterialName => "Default-Material";

		Material[] Shared
		{
			get
			{
				if (m_shared == null)
				{
					Material def = new Material(Shader.Find(DefaultMaterialName == "Sprites-Default" ? "Sprites/Default" : "Standard"));
					def.name = DefaultMaterialName;
					m_shared = new Material[] { def };
				}
				return m_shared;
			}
		}

		public Material sharedMaterial
		{
			get { Material[] s = Shared; return s.Length > 0 ? s[0] : null; }
			set
			{
				Material[] s = (Material[])Shared.Clone();
				if (s.Length == 0) s = new Material[1];
				s[0] = value;
				m_shared = s;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])Shared.Clone(); }
			set { m_shared = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		public Material material
		{
			get
			{
				Material[] s = Shared;
				if (s.Length == 0 || (object)s[0] == null) return null;
				return Own(0);
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				Material[] s = Shared;
				Material[] r = new Material[s.Length];
				for (int i = 0; i < s.Length; i++) r[i] = (object)s[i] == null ? null : Own(i);
				return r;
			}
			set { sharedMaterials = value; }
		}

		// the renderer's own copy of shared material i (made once, as the engine's "(Instance)")
		Material Own(int i)
		{
			Material m = m_shared[i];
			if (ReferenceEquals(m.instanceOwner, this)) return m;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			copy.instanceOwner = this;
			Material[] s = (Material[])m_shared.Clone();
			s[i] = copy;
			m_shared = s;
			return copy;
		}

		// the drawn shape's box in the object's own space
		internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

		public Bounds bounds
		{
			get { Bounds b = LocalBounds; return PhysicsShape.FromBox(transform, b.center, b.size).Box; }
		}

		public bool isVisible
		{
			get
			{
				if (!m_enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
				Bounds b = bounds;
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
				{
					if (cam.enabled && cam.Sees(b)) return true;
				}
				return false;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds
		{
			get
			{
				TextMesh text = GetComponent<TextMesh>();
				if (text != null) return text.LocalBounds;
				return base.LocalBounds;
			}
		}

		internal override string DefaultMaterialName => GetComponent<TextMesh>() != null ? "Font Material" : base.DefaultMaterialName;
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public enum SpriteDrawMode
	{
		Simple = 0,
		Tiled = 2
	}

	public enum SpriteTileMode
	{
		Continuous = 0,
		Adaptive = 1
	}

	public class SpriteRenderer : Renderer
	{
		Sprite m_sprite;
		Vector2 m_size = Vector2.one;

		public Color color = Color.white;
		public bool flipX;
		public bool flipY;
		public SpriteDrawMode drawMode = SpriteDrawMode.Simple;
		public SpriteTileMode tileMode = SpriteTileMode.Continuous;

		internal override string DefaultMaterialName => "Sprites-Default";

		public Sprite sprite
		{
			get { return m_sprite; }
			set
			{
				m_sprite = value;
				// the engine takes the new sprite's size when it is drawn simply
				if (value != null && drawMode == SpriteDrawMode.Simple) m_size = new Vector2(value.bounds.size.x, value.bounds.size.y);
			}
		}

		// the drawn size for the Sliced and Tiled modes (the sprite's own size in Simple mode)
		public Vector2 size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		internal override Bounds LocalBounds
		{
			get
			{
				if (m_sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
				Bounds b = m_sprite.bounds;
				if (drawMode != SpriteDrawMode.Simple)
				{
					Vector2 pivot = new Vector2(m_sprite.pivot.x / m_sprite.rect.width, m_sprite.pivot.y / m_sprite.rect.height);
					b = new Bounds(new Vector3((0.5f - pivot.x) * m_size.x, (0.5f - pivot.y) * m_size.y, 0f), new Vector3(m_size.x, m_size.y, b.size.z));
				}
				Vector3 c = b.center;
				if (flipX) c.x = -c.x;
				if (flipY) c.y = -c.y;
				b.center = c;
				return b;
			}
		}
	}

	public class TrailRenderer : Renderer
	{
		// replaced, never changed in place, so a copied renderer keeps its own trail
		Vector3[] m_positions = new Vector3[0];

		public float time = 5f;
		public Gradient colorGradient = new Gradient();

		// removes every point of the trail
		public void Clear() { m_positions = new Vector3[0]; }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		On = 1,
		ShadowsOnly = 3
	}
}

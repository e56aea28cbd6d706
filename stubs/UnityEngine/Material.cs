// A stand-in for the game engine's API (UnityEngine.Material, Shader): named property stores, no shading.
// A material keeps the floats, colours and textures set on it; `color` is "_Color", `mainTexture`
// is "_MainTex". Shader.Find gives one shader object per name; global shader floats are kept by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_texScale = new Dictionary<string, Vector2>();
		int m_renderQueue = -1;

		// the renderer that made this copy for itself (Renderer.material)
		internal Renderer instanceOwner;

		public Shader shader;

		// a placeholder material (an asset that has no file): its shader is the engine's error shader
		public Material()
		{
			shader = Shader.Find("Hidden/InternalErrorShader");
			m_colors["_Color"] = Color.white;
		}

		public Material(Shader shader)
		{
			this.shader = shader;
			m_colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			CopyFrom(source);
			name = source.name;
		}

		void CopyFrom(Material source)
		{
			shader = source.shader;
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_texScale = new Dictionary<string, Vector2>(source.m_texScale);
			m_renderQueue = source.m_renderQueue;
		}

		internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.CopyFrom(this);
			copy.instanceOwner = null;
			return copy;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale("_MainTex"); }
			set { SetTextureScale("_MainTex", value); }
		}

		// -1 means "the shader's queue", as in the engine
		public int renderQueue
		{
			get { return m_renderQueue >= 0 ? m_renderQueue : (shader != null ? shader.renderQueue : 2000); }
			set { m_renderQueue = value; }
		}

		public void SetFloat(string name, float value) { m_floats[name] = value; }
		public float GetFloat(string name) => m_floats.TryGetValue(name, out float v) ? v : 0f;

		public void SetColor(string name, Color value) { m_colors[name] = value; }
		public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f);

		public void SetTexture(string name, Texture value) { m_textures[name] = value; }
		public Texture GetTexture(string name) => m_textures.TryGetValue(name, out Texture t) ? t : null;

		public void SetTextureScale(string name, Vector2 value) { m_texScale[name] = value; }
		public Vector2 GetTextureScale(string name) => m_texScale.TryGetValue(name, out Vector2 v) ? v : Vector2.one;
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();
		static Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();

		public int renderQueue = 2000;

		// one shader object per name, as the engine's shader assets
		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!s_byName.TryGetValue(name, out Shader s))
			{
				s = new Shader();
				s.name = name;
				if (name.StartsWith("Sprites/") || name.Contains("Transparent") || name.StartsWith("GUI/") || name.StartsWith("UI/")) s.renderQueue = 3000;
				s_byName[name] = s;
			}
			return s;
		}

		public static void SetGlobalFloat(string name, float value) { s_globalFloats[name] = value; }

		// clears the global values (EngineHost.Reset)
		internal static void ResetState()
		{
			s_globalFloats.Clear();
		}
	}
}

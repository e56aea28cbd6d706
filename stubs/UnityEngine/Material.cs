// A stand-in for the game engine's API (UnityEngine.Material, Shader): named property stores, no shading.
// A material keeps the floats, colours, vectors and textures set on it; `color` is "_Color", `mainTexture`
// is "_MainTex". Shader.Find gives one shader object per name; global shader values are kept by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_texScale = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_texOffset = new Dictionary<string, Vector2>();
		HashSet<string> m_keywords = new HashSet<string>();
		int m_renderQueue = -1;

		// the renderer that made this copy for itself (Renderer.material)
		internal Renderer instanceOwner;

		public Shader shader;
		public bool enableInstancing;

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
			m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_texScale = new Dictionary<string, Vector2>(source.m_texScale);
			m_texOffset = new Dictionary<string, Vector2>(source.m_texOffset);
			m_keywords = new HashSet<string>(source.m_keywords);
			m_renderQueue = source.m_renderQueue;
			enableInstancing = source.enableInstancing;
		}

		internal override Object CloneAsset()
		{
			Material copy = (Material)base.CloneAsset();
			copy.CopyFrom(this);
			copy.instanceOwner = null;
			return copy;
		}

		public void CopyPropertiesFromMaterial(Material mat) { CopyFrom(mat); }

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

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		// -1 means "the shader's queue", as in the engine
		public int renderQueue
		{
			get { return m_renderQueue >= 0 ? m_renderQueue : (shader != null ? shader.renderQueue : 2000); }
			set { m_renderQueue = value; }
		}

		public string[] shaderKeywords
		{
			get { return new List<string>(m_keywords).ToArray(); }
			set { m_keywords = new HashSet<string>(value ?? new string[0]); }
		}

		public bool HasProperty(string name)
		{
			return m_floats.ContainsKey(name) || m_colors.ContainsKey(name) || m_vectors.ContainsKey(name) || m_textures.ContainsKey(name);
		}

		public bool HasProperty(int nameID) => HasProperty(Shader.IDToName(nameID));

		public void SetFloat(string name, float value) { m_floats[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
		public float GetFloat(string name) => m_floats.TryGetValue(name, out float v) ? v : 0f;
		public float GetFloat(int nameID) => GetFloat(Shader.IDToName(nameID));

		public void SetInt(string name, int value) { m_floats[name] = value; }
		public void SetInt(int nameID, int value) { SetInt(Shader.IDToName(nameID), value); }
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => GetInt(Shader.IDToName(nameID));

		public void SetColor(string name, Color value) { m_colors[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
		public Color GetColor(string name) => m_colors.TryGetValue(name, out Color c) ? c : (m_vectors.TryGetValue(name, out Vector4 v) ? (Color)v : new Color(0f, 0f, 0f, 0f));
		public Color GetColor(int nameID) => GetColor(Shader.IDToName(nameID));

		public void SetVector(string name, Vector4 value) { m_vectors[name] = value; }
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
		public Vector4 GetVector(string name) => m_vectors.TryGetValue(name, out Vector4 v) ? v : (m_colors.TryGetValue(name, out Color c) ? (Vector4)c : Vector4.zero);
		public Vector4 GetVector(int nameID) => GetVector(Shader.IDToName(nameID));

		public void SetTexture(string name, Texture value) { m_textures[name] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
		public Texture GetTexture(string name) => m_textures.TryGetValue(name, out Texture t) ? t : null;
		public Texture GetTexture(int nameID) => GetTexture(Shader.IDToName(nameID));

		public void SetTextureScale(string name, Vector2 value) { m_texScale[name] = value; }
		public Vector2 GetTextureScale(string name) => m_texScale.TryGetValue(name, out Vector2 v) ? v : Vector2.one;
		public void SetTextureOffset(string name, Vector2 value) { m_texOffset[name] = value; }
		public Vector2 GetTextureOffset(string name) => m_texOffset.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;

		public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();
		static Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static List<string> s_idNames = new List<string>();
		static Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();
		static Dictionary<string, Color> s_globalColors = new Dictionary<string, Color>();
		static Dictionary<string, Vector4> s_globalVectors = new Dictionary<string, Vector4>();
		static Dictionary<string, Texture> s_globalTextures = new Dictionary<string, Texture>();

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

		public static int PropertyToID(string name)
		{
			if (!s_ids.TryGetValue(name, out int id))
			{
				id = s_idNames.Count;
				s_ids[name] = id;
				s_idNames.Add(name);
			}
			return id;
		}

		internal static string IDToName(int id) => id >= 0 && id < s_idNames.Count ? s_idNames[id] : "#" + id;

		public static void SetGlobalFloat(string name, float value) { s_globalFloats[name] = value; }
		public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToName(nameID), value); }
		public static float GetGlobalFloat(string name) => s_globalFloats.TryGetValue(name, out float v) ? v : 0f;
		public static float GetGlobalFloat(int nameID) => GetGlobalFloat(IDToName(nameID));
		public static void SetGlobalInt(string name, int value) { s_globalFloats[name] = value; }
		public static int GetGlobalInt(string name) => (int)GetGlobalFloat(name);
		public static void SetGlobalColor(string name, Color value) { s_globalColors[name] = value; }
		public static Color GetGlobalColor(string name) => s_globalColors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
		public static void SetGlobalVector(string name, Vector4 value) { s_globalVectors[name] = value; }
		public static Vector4 GetGlobalVector(string name) => s_globalVectors.TryGetValue(name, out Vector4 v) ? v : Vector4.zero;
		public static void SetGlobalTexture(string name, Texture value) { s_globalTextures[name] = value; }
		public static Texture GetGlobalTexture(string name) => s_globalTextures.TryGetValue(name, out Texture t) ? t : null;

		// clears the global values (EngineHost.Reset)
		internal static void ResetState()
		{
			s_globalFloats.Clear();
			s_globalColors.Clear();
			s_globalVectors.Clear();
			s_globalTextures.Clear();
		}
	}
}

// A stand-in for the game engine's API (UnityEngine.GameObject): a named node of the scene with a Transform,
// an active state, a tag, a layer and a list of components. New objects join the running scene; objects
// built by Resources as prefab templates stay outside it until instantiated.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal Transform m_transform;
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_inScene;

		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		// inScene false: a prefab template that Resources holds (no messages, not found by the Find calls)
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (inScene) EngineHost.AddToScene(this);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;

		public bool activeSelf => m_activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				return true;
			}
		}

		// in the running scene, not destroyed, and active with all its parents
		internal bool IsLive => m_inScene && !m_destroyed && activeInHierarchy;

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = IsLive;
			m_activeSelf = value;
			bool now = IsLive;
			if (!was && now) EngineHost.Activate(this);
			else if (was && !now) EngineHost.Deactivate(this);
		}

		public bool CompareTag(string tag) => this.tag == tag;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return m_transform;
			// As in the engine, a TextMesh requires a MeshRenderer and brings one along.
			if (componentType == typeof(TextMesh) && GetComponent(typeof(MeshRenderer)) == null) AddComponent(typeof(MeshRenderer));
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			EngineHost.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (c is T t && !c.m_destroyed) return t;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_components)
				if (c is T t && !c.m_destroyed) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(m_transform, includeInactive, list, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(m_transform, includeInactive, list, false);
			return list.ToArray();
		}

		// depth first, this object first
		static bool Collect<T>(Transform t, bool includeInactive, List<T> list, bool firstOnly)
		{
			GameObject g = t.m_gameObject;
			if (!includeInactive && !g.activeInHierarchy) return false;
			foreach (Component c in g.m_components)
				if (c is T x && !c.m_destroyed)
				{
					list.Add(x);
					if (firstOnly) return true;
				}
			foreach (Transform child in t.m_children.ToArray())
				if (Collect(child, includeInactive, list, firstOnly)) return true;
			return false;
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy) continue;
				T found = t.m_gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		// calls the method named methodName on every MonoBehaviour of this object
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in m_components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || c.m_destroyed) continue;
				MethodInfo m = EngineHost.FindMethod(c.GetType(), methodName, value);
				if (m == null) continue;
				object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
				if (EngineHost.Call(mb, m, args) is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
			}
		}

		// the first active object with this name ("a/b" walks children by name)
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			foreach (GameObject g in EngineHost.SceneObjects())
			{
				if (!g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
				Transform t = g.m_transform;
				bool ok = true;
				int first = parts[0].Length == 0 ? 1 : 0;
				for (int i = parts.Length - 2; i >= first && ok; i--)
				{
					t = t.m_parent;
					ok = t != null && t.m_gameObject.name == parts[i];
				}
				if (ok && (first == 0 || t.m_parent == null)) return g;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in EngineHost.SceneObjects())
				if (g.tag == tag && g.activeInHierarchy) return g;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (GameObject g in EngineHost.SceneObjects())
				if (g.tag == tag && g.activeInHierarchy) list.Add(g);
			return list.ToArray();
		}
	}
}

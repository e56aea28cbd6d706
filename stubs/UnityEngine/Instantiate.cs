// A stand-in for the game engine's API (Object.Instantiate): a deep copy of an object tree. Every object of
// the tree is copied with its name, tag, layer, active state, local position/rotation/scale and
// components; the components' fields are copied, with references to objects and components inside the
// tree pointed at their copies (references outside, such as assets, are shared). Arrays, List<T> and
// [Serializable] game classes are copied deeply; fields of other reference types (dictionaries, delegates,
// multi-dimensional arrays) and readonly or [NonSerialized] fields keep the new component's own
// initial value, as the engine's serialisation does. The copy joins the scene (Awake / OnEnable when
// active); the root's name gets "(Clone)". An asset that is not a tree (Material, Sprite...) is copied
// member-wise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		static readonly object Keep = new object();

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
			if (src == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(src, map);
			root.name = src.name + "(Clone)";
			Transform rt = root.m_transform, st = src.m_transform;
			if (st.m_parent != null)
			{
				rt.position = st.position;
				rt.rotation = st.rotation;
			}
			if (position.HasValue)
			{
				if (parent != null) rt.SetParent(parent, false);
				rt.position = position.Value;
				rt.rotation = rotation.Value;
			}
			else if (parent != null) rt.SetParent(parent, worldSpace);
			var pairs = new List<KeyValuePair<object, object>>(map);
			foreach (KeyValuePair<object, object> pair in pairs)
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			Register(root);
			if (root.IsLive) Activate(root);
			return original is Component ? (Object)map[original] : root;
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.name, false);
			map[src] = g;
			map[src.m_transform] = g.m_transform;
			g.tag = src.tag;
			g.layer = src.layer;
			g.isStatic = src.isStatic;
			g.m_activeSelf = src.m_activeSelf;
			Transform st = src.m_transform, t = g.m_transform;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			t.m_eulerHint = st.m_eulerHint;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_gameObject = g;
				g.m_components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.m_children)
			{
				GameObject cg = CloneTree(child.m_gameObject, map);
				cg.m_transform.m_parent = t;
				t.m_children.Add(cg.m_transform);
			}
			return g;
		}

		static void Register(GameObject g)
		{
			AddToScene(g);
			foreach (Component c in g.m_components)
				if (c is MonoBehaviour mb) s_behaviours.Add(mb);
			foreach (Transform child in g.m_transform.m_children) Register(child.m_gameObject);
		}

		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				CopyDeclaredFields(t, src, dst, map);
		}

		static void CopyDeclaredFields(Type t, object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in t.GetFields(Fields))
			{
				if (f.IsInitOnly || f.IsNotSerialized) continue;
				object v = CopyValue(f.GetValue(src), map);
				if (v != Keep) f.SetValue(dst, v);
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (map.TryGetValue(v, out object done)) return done;
			if (v is Array a)
			{
				if (a.Rank != 1) return Keep;
				Type et = t.GetElementType();
				if (et.IsValueType || et == typeof(string)) return a.Clone();
				Array na = Array.CreateInstance(et, a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++)
				{
					object e = CopyValue(a.GetValue(i), map);
					na.SetValue(e == Keep ? null : e, i);
				}
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (object item in (IList)v)
				{
					object e = CopyValue(item, map);
					nl.Add(e == Keep ? null : e);
				}
				return nl;
			}
			if (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? string.Empty).StartsWith("System"))
			{
				object n = RuntimeHelpers.GetUninitializedObject(t);
				map[v] = n;
				for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
					foreach (FieldInfo f in x.GetFields(Fields))
					{
						object e = CopyValue(f.GetValue(v), map);
						f.SetValue(n, e == Keep ? null : e);
					}
				return n;
			}
			return Keep;
		}
	}
}

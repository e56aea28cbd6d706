// A stand-in for the game engine's API: the host side that the engine itself would be. It holds the
// running scene, steps frames and sends the script messages.
//
// One frame (Step): Time advances 1/60 s times Time.timeScale; key states are latched; Start for scripts
// that have not started; fixed steps of Time.fixedDeltaTime while fixed time is behind time (FixedUpdate,
// Physics.Step, WaitForFixedUpdate coroutines); Start again for scripts made during the fixed steps;
// Update; coroutines (yield null, WaitForSeconds); Invoke calls that are due; LateUpdate; destroys that
// are due (OnDisable, OnDestroy); a scene load asked for during the frame.
// Awake (and OnEnable when enabled) is sent when a script is added to an active object, when its object
// first becomes active, or, for a scene being built, once the build action has returned.
// Messages are found by name on the script's class or its bases, whatever their access. An exception
// thrown by a message or a coroutine is written to Console.Error and kept in Errors; the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		static readonly Dictionary<int, Action> s_scenes = new Dictionary<int, Action>();
		internal static readonly List<GameObject> s_scene = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<PendingDestroy> s_destroys = new List<PendingDestroy>();
		static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
		static int s_suspend;
		static bool s_inFrame;
		static int s_pendingScene = -1;

		struct PendingDestroy { public Object obj; public double due; }
		class PendingInvoke { public MonoBehaviour owner; public string method; public double due; }

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; set; }

		/// <summary>Where Resources.Load looks for files.</summary>
		public static string ResourcesRoot { get; set; } = DefaultResourcesRoot;
		static string DefaultResourcesRoot => Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>What Application.persistentDataPath returns.</summary>
		public static string PersistentDataPath { get; set; } = DefaultPersistentDataPath;
		static string DefaultPersistentDataPath => Path.Combine(AppContext.BaseDirectory, "PersistentData");

		/// <summary>Exceptions thrown by messages, coroutines and Invoke calls since the last Reset.</summary>
		public static List<Exception> Errors { get; } = new List<Exception>();

		/// <summary>Frames stepped so far (Time.frameCount).</summary>
		public static int FrameCount => Time.s_frameCount;

		public static void RegisterScene(int index, Action build) => s_scenes[index] = build;

		/// <summary>Destroys every object and builds the registered scene. Asked for inside a frame
		/// (SceneManager.LoadScene), it happens at the end of that frame.</summary>
		public static void LoadScene(int index)
		{
			if (!s_scenes.ContainsKey(index)) throw new ArgumentException("Scene " + index + " was not registered with EngineHost.RegisterScene.");
			if (s_inFrame) s_pendingScene = index;
			else DoLoadScene(index);
		}

		static void DoLoadScene(int index)
		{
			foreach (GameObject g in s_scene.ToArray())
				if (!g.m_destroyed && g.m_transform.m_parent == null) DestroyGameObject(g);
			s_destroys.Clear();
			Compact();
			s_suspend++;
			try { s_scenes[index](); }
			catch (Exception e) { ReportError(e); }
			finally { s_suspend--; }
			foreach (GameObject g in s_scene.ToArray())
				if (g.m_transform.m_parent == null && g.IsLive) Activate(g);
		}

		/// <summary>Holds a key down (true) or lets it go (false); seen by Input from the next frame on.
		/// A key pressed and let go between two frames still reads as down for one frame.</summary>
		public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		public static void Step()
		{
			if (s_inFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame.");
			s_inFrame = true;
			try
			{
				Time.BeginFrame();
				Input.BeginFrame();
				StartPass();
				float fixedStep = Time.fixedDeltaTime;
				while (fixedStep > 0f && Time.s_fixedTime + fixedStep <= Time.s_time + 1e-6)
				{
					Time.s_fixedTime += fixedStep;
					Time.s_inFixed = true;
					try
					{
						UpdatePass("FixedUpdate");
						try { Physics.Step(fixedStep); }
						catch (Exception e) { ReportError(e); }
						foreach (Coroutine c in s_coroutines.ToArray())
							if (!c.m_done && c.m_wait == Coroutine.Wait.Fixed) c.Advance();
					}
					finally { Time.s_inFixed = false; }
				}
				StartPass();
				UpdatePass("Update");
				foreach (Coroutine c in s_coroutines.ToArray())
					if (!c.m_done && c.ReadyAfterUpdate()) c.Advance();
				InvokePass();
				UpdatePass("LateUpdate");
				DestroyPass();
				Compact();
			}
			finally { s_inFrame = false; }
			if (s_pendingScene >= 0)
			{
				int index = s_pendingScene;
				s_pendingScene = -1;
				DoLoadScene(index);
			}
		}

		/// <summary>Destroys everything without messages and clears the stand-in's state (time, input,
		/// registered scenes, loaded resources, errors, settings, and the math/asset/physics statics): for tests.</summary>
		public static void Reset()
		{
			foreach (GameObject g in s_scene)
			{
				foreach (Component c in g.m_components) c.m_destroyed = true;
				g.m_destroyed = true;
			}
			foreach (Coroutine c in s_coroutines) c.m_done = true;
			s_scene.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_destroys.Clear();
			s_invokes.Clear();
			s_scenes.Clear();
			s_suspend = 0;
			s_pendingScene = -1;
			QuitRequested = false;
			Errors.Clear();
			Time.ResetState();
			Input.ResetState();
			Resources.ResetState();
			Application.ResetState();
			Screen.ResetState();
			QualitySettings.ResetState();
			LeafState.Reset();
		}

		// ---- registry ----

		internal static void AddToScene(GameObject g)
		{
			g.m_inScene = true;
			s_scene.Add(g);
		}

		internal static GameObject[] SceneObjects()
		{
			var list = new List<GameObject>(s_scene.Count);
			foreach (GameObject g in s_scene)
				if (!g.m_destroyed) list.Add(g);
			return list.ToArray();
		}

		// objects of that type on active objects of the scene, in creation order
		internal static List<Object> FindAll(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject g in s_scene)
			{
				if (g.m_destroyed || !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) list.Add(g);
				if (type == typeof(GameObject)) continue;
				foreach (Component c in g.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			return list;
		}

		static void Compact()
		{
			s_scene.RemoveAll(g => g.m_destroyed);
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_coroutines.RemoveAll(c => c.m_done);
		}

		// ---- messages ----

		static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<(Type, string, Type), MethodInfo> s_methods = new Dictionary<(Type, string, Type), MethodInfo>();
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// the parameterless instance method of that name on the script's class or a base below MonoBehaviour
		static MethodInfo Message(Type type, string name)
		{
			if (s_messages.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
			s_messages[(type, name)] = m;
			return m;
		}

		// the method a name-based call (SendMessage, Invoke, StartCoroutine(string)) reaches: no parameter,
		// or one that takes the value
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			Type vt = value?.GetType();
			if (s_methods.TryGetValue((type, name, vt), out MethodInfo found)) return found;
			MethodInfo none = null, one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 && none == null) none = m;
					else if (ps.Length == 1 && one == null &&
						(vt == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsAssignableFrom(vt)))
						one = m;
				}
			found = value != null ? one ?? none : none ?? one;
			s_methods[(type, name, vt)] = found;
			return found;
		}

		internal static object Call(MonoBehaviour target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				ReportError(e);
				return null;
			}
		}

		// sends a message; an IEnumerator Start (or other message) runs as a coroutine
		static void Send(MonoBehaviour mb, string message)
		{
			MethodInfo m = Message(mb.GetType(), message);
			if (m == null) return;
			object r = Call(mb, m, null);
			if (r is IEnumerator routine) mb.StartCoroutine(routine);
		}

		internal static void ReportError(Exception e)
		{
			Errors.Add(e);
			Console.Error.WriteLine(e);
		}

		// ---- activation ----

		internal static void ComponentAdded(Component c)
		{
			GameObject g = c.m_gameObject;
			if (!(c is MonoBehaviour mb) || !g.m_inScene) return;
			s_behaviours.Add(mb);
			if (s_suspend > 0 || !g.IsLive) return;
			mb.m_awoken = true;
			Send(mb, "Awake");
			if (mb.m_enabled && !mb.m_destroyed && g.IsLive && !mb.m_onEnableSent)
			{
				mb.m_onEnableSent = true;
				Send(mb, "OnEnable");
			}
		}

		// the object has just become active in the scene: Awake / OnEnable through its active subtree
		internal static void Activate(GameObject root)
		{
			if (s_suspend > 0) return;
			foreach (GameObject g in Subtree(root, true))
				foreach (Component c in g.m_components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
					if (!g.IsLive) break;
					if (!mb.m_awoken)
					{
						mb.m_awoken = true;
						Send(mb, "Awake");
					}
					if (mb.m_enabled && !mb.m_destroyed && g.IsLive && !mb.m_onEnableSent)
					{
						mb.m_onEnableSent = true;
						Send(mb, "OnEnable");
					}
				}
		}

		// the object has just stopped being active: OnDisable through the subtree, coroutines stop
		internal static void Deactivate(GameObject root)
		{
			foreach (GameObject g in Subtree(root, true))
				foreach (Component c in g.m_components.ToArray())
				{
					if (!(c is MonoBehaviour mb)) continue;
					if (mb.m_onEnableSent)
					{
						mb.m_onEnableSent = false;
						Send(mb, "OnDisable");
					}
					mb.StopAllCoroutines();
				}
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (s_suspend > 0 || !mb.m_awoken || mb.m_destroyed || !mb.m_gameObject.IsLive) return;
			if (mb.m_enabled && !mb.m_onEnableSent)
			{
				mb.m_onEnableSent = true;
				Send(mb, "OnEnable");
			}
			else if (!mb.m_enabled && mb.m_onEnableSent)
			{
				mb.m_onEnableSent = false;
				Send(mb, "OnDisable");
			}
		}

		// the root and its descendants in depth-first order; activeOnly skips children that are inactive themselves
		static List<GameObject> Subtree(GameObject root, bool activeOnly)
		{
			var list = new List<GameObject>();
			AddSubtree(root.m_transform, activeOnly, list);
			return list;
		}

		static void AddSubtree(Transform t, bool activeOnly, List<GameObject> list)
		{
			list.Add(t.m_gameObject);
			foreach (Transform c in t.m_children.ToArray())
				if (!activeOnly || c.m_gameObject.m_activeSelf) AddSubtree(c, activeOnly, list);
		}

		// ---- passes ----

		static void StartPass()
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (!mb.m_started && mb.m_awoken && mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.IsLive)
				{
					mb.m_started = true;
					Send(mb, "Start");
				}
		}

		static void UpdatePass(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.m_started && mb.m_enabled && !mb.m_destroyed && mb.m_gameObject.IsLive)
					Send(mb, message);
		}

		// ---- Invoke ----

		internal static void ScheduleInvoke(MonoBehaviour owner, string method, float delay)
		{
			s_invokes.Add(new PendingInvoke { owner = owner, method = method, due = Time.s_time + delay });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(p => p.owner == (object)owner && (method == null || p.method == method));
		}

		static void InvokePass()
		{
			foreach (PendingInvoke p in s_invokes.ToArray())
			{
				if (p.due > Time.s_time + 1e-6 || !s_invokes.Remove(p)) continue;
				if (p.owner.m_destroyed) continue;
				MethodInfo m = FindMethod(p.owner.GetType(), p.method, null);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + p.owner.GetType().Name + "." + p.method + " couldn't be called.");
					continue;
				}
				object r = Call(p.owner, m, m.GetParameters().Length == 0 ? null : new object[] { null });
				if (r is IEnumerator routine) p.owner.StartCoroutine(routine);
			}
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if ((object)obj == null || obj.m_destroyed) return;
			s_destroys.Add(new PendingDestroy { obj = obj, due = Time.s_time + delay });
		}

		static void DestroyPass()
		{
			while (true)
			{
				int i = s_destroys.FindIndex(p => p.due <= Time.s_time + 1e-6);
				if (i < 0) return;
				Object o = s_destroys[i].obj;
				s_destroys.RemoveAt(i);
				DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_destroyed) return;
			switch (o)
			{
				case GameObject g: DestroyGameObject(g); break;
				case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'."); break;
				case Component c: DestroyComponent(c); break;
				default: o.m_destroyed = true; break;
			}
		}

		static void DestroyGameObject(GameObject root)
		{
			if (root.IsLive) Deactivate(root);
			List<GameObject> all = Subtree(root, false);
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Send(mb, "OnDestroy");
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components)
				{
					if (c is MonoBehaviour mb)
					{
						mb.StopAllCoroutines();
						CancelInvoke(mb, null);
					}
					c.m_destroyed = true;
				}
				g.m_destroyed = true;
			}
			Transform rt = root.m_transform;
			if (rt.m_parent != null)
			{
				rt.m_parent.m_children.Remove(rt);
				rt.m_parent = null;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.m_onEnableSent)
				{
					mb.m_onEnableSent = false;
					Send(mb, "OnDisable");
				}
				if (mb.m_awoken) Send(mb, "OnDestroy");
				mb.StopAllCoroutines();
				CancelInvoke(mb, null);
			}
			c.m_destroyed = true;
			c.m_gameObject.m_components.Remove(c);
		}
	}
}

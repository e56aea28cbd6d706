// A stand-in for the game engine's API (UnityEngine.MonoBehaviour): the base of the game's scripts. The
// frame loop (EngineHost) finds their messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate,
// OnDisable, OnDestroy) by name; coroutines and Invoke are run by EngineHost too.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_onEnableSent;
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

		// runs the IEnumerator method of that name (any access) as a coroutine
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = EngineHost.FindMethod(GetType(), methodName, value);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name);
				return null;
			}
			var routine = (IEnumerator)EngineHost.Call(this, m, m.GetParameters().Length == 0 ? null : new object[] { value });
			return StartCoroutine(routine, methodName);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (m_gameObject == null || !m_gameObject.IsLive)
			{
				// as in the engine: an inactive or destroyed object runs no coroutine
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, methodName);
			m_coroutines.Add(c);
			EngineHost.s_coroutines.Add(c);
			c.Advance();
			// as in the engine: a coroutine that ends in its first step gives no Coroutine
			return c.m_done ? null : c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_owner == this) routine.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray()) c.Stop();
		}

		// calls the method of that name (any access) after time (scaled) seconds
		public void Invoke(string methodName, float time) => EngineHost.ScheduleInvoke(this, methodName, time);

		public static void print(object message) => Debug.Log(message);
	}
}

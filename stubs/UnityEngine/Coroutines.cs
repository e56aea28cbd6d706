// A stand-in for the game engine's API (coroutines): YieldInstruction, Coroutine and the wait instructions.
// A coroutine runs at once up to its first yield; then EngineHost resumes it: `yield return null` (or any
// other value) on the next frame after Update, WaitForSeconds once that much scaled time has passed,
// WaitForFixedUpdate after the next FixedUpdate, a nested IEnumerator runs inside it and a yielded Coroutine
// is waited for to its end. It stops with StopCoroutine or when its object is
// deactivated or destroyed (a coroutine waiting for a stopped one then waits forever, as in the engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, Frame, Seconds, Fixed, Routine }

		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		internal readonly string m_methodName;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		readonly List<Coroutine> m_waiters = new List<Coroutine>();
		internal bool m_done;

		internal Wait m_wait;
		internal int m_yieldFrame;
		internal double m_until;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_root = routine;
			m_methodName = methodName;
			m_stack.Push(routine);
		}

		// runs the routine up to its next wait
		internal void Advance()
		{
			m_wait = Wait.None;
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					EngineHost.ReportError(e);
					Stop();
					return;
				}
				if (m_done) return;
				if (!more)
				{
					m_stack.Pop();
					if (m_stack.Count == 0) { Finish(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
				SetWait(y);
				return;
			}
		}

		void SetWait(object y)
		{
			m_yieldFrame = Time.s_frameCount;
			switch (y)
			{
				case WaitForSeconds s:
					m_wait = Wait.Seconds;
					m_until = Time.s_time + s.m_seconds;
					break;
				case WaitForFixedUpdate _:
					m_wait = Wait.Fixed;
					break;
				case Coroutine c when !c.m_done && c != this:
					m_wait = Wait.Routine;
					c.m_waiters.Add(this);
					break;
				default:
					m_wait = Wait.Frame;
					break;
			}
		}

		// ready in the pass after Update (yield null, seconds)
		internal bool ReadyAfterUpdate()
		{
			if (m_yieldFrame >= Time.s_frameCount) return false;
			switch (m_wait)
			{
				case Wait.Frame: return true;
				case Wait.Seconds: return Time.s_time >= m_until - 1e-6;
				default: return false;
			}
		}

		void Finish()
		{
			Detach();
			foreach (Coroutine w in m_waiters.ToArray())
				if (!w.m_done && w.m_wait == Wait.Routine) w.Advance();
			m_waiters.Clear();
		}

		internal void Stop()
		{
			if (m_done) return;
			Detach();
		}

		void Detach()
		{
			m_done = true;
			m_owner.m_coroutines.Remove(this);
		}
	}
}

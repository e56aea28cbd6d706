// A stand-in for the game engine's API (coroutines): YieldInstruction, Coroutine and the wait instructions.
// A coroutine runs at once up to its first yield; then EngineHost resumes it: `yield return null` (or any
// other value) on the next frame after Update, WaitForSeconds once that much scaled time has passed,
// WaitForSecondsRealtime on unscaled time, WaitForFixedUpdate after the next FixedUpdate, WaitForEndOfFrame
// after LateUpdate, WaitUntil / WaitWhile when the condition holds, a nested IEnumerator runs inside it and
// a yielded Coroutine is waited for to its end. It stops with StopCoroutine or when its object is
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

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		public float waitTime;
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitUntil : YieldInstruction
	{
		internal Func<bool> m_predicate;
	}

	public sealed class WaitWhile : YieldInstruction
	{
		internal Func<bool> m_predicate;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, Frame, Seconds, Realtime, EndOfFrame, Fixed, Condition, Routine }

		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		internal readonly string m_methodName;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		readonly List<Coroutine> m_waiters = new List<Coroutine>();
		internal bool m_done;

		internal Wait m_wait;
		internal int m_yieldFrame;
		internal double m_until;
		Func<bool> m_condition;
		bool m_conditionGoal;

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
				if (SetWait(y)) return;
			}
		}

		// false when the wait is already over
		bool SetWait(object y)
		{
			m_yieldFrame = Time.s_frameCount;
			switch (y)
			{
				case WaitForSeconds s:
					m_wait = Wait.Seconds;
					m_until = Time.s_time + s.m_seconds;
					return true;
				case WaitForSecondsRealtime r:
					m_wait = Wait.Realtime;
					m_until = Time.s_unscaledTime + r.waitTime;
					return true;
				case WaitForEndOfFrame _:
					m_wait = Wait.EndOfFrame;
					return true;
				case WaitForFixedUpdate _:
					m_wait = Wait.Fixed;
					return true;
				case WaitUntil u:
					return SetCondition(u.m_predicate, true);
				case WaitWhile w:
					return SetCondition(w.m_predicate, false);
				case Coroutine c when !c.m_done && c != this:
					m_wait = Wait.Routine;
					c.m_waiters.Add(this);
					return true;
				default:
					m_wait = Wait.Frame;
					return true;
			}
		}

		bool SetCondition(Func<bool> predicate, bool goal)
		{
			m_condition = predicate;
			m_conditionGoal = goal;
			if (ConditionMet()) return false;
			m_wait = Wait.Condition;
			return true;
		}

		bool ConditionMet()
		{
			try { return m_condition() == m_conditionGoal; }
			catch (Exception e)
			{
				EngineHost.ReportError(e);
				Stop();
				return false;
			}
		}

		// ready in the pass after Update (yield null, seconds, conditions)
		internal bool ReadyAfterUpdate()
		{
			if (m_yieldFrame >= Time.s_frameCount) return false;
			switch (m_wait)
			{
				case Wait.Frame: return true;
				case Wait.Seconds: return Time.s_time >= m_until - 1e-6;
				case Wait.Realtime: return Time.s_unscaledTime >= m_until - 1e-6;
				case Wait.Condition: return ConditionMet() && !m_done;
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

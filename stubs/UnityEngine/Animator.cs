// A stand-in for the game engine's API (UnityEngine.Animator): no clips are sampled. Play/PlayInFixedTime/CrossFade
// record the state now playing on a layer and when it started; the parameters (triggers, bools, ints, floats) are
// stored. GetCurrentAnimatorStateInfo reports the recorded state; a state lasts 1 second at speed 1 and loops.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
		internal string m_name;
		internal int m_hash;
		internal float m_normalizedTime;
		internal float m_length;
		internal float m_speed;

		public bool IsName(string name)
		{
			int h = Animator.StringToHash(name);
			return h == m_hash || h == Animator.StringToHash("Base Layer." + m_name);
		}

		public int shortNameHash => m_hash;
		public int fullPathHash => Animator.StringToHash("Base Layer." + m_name);
		public int nameHash => fullPathHash;
		public float normalizedTime => m_normalizedTime;
		public float length => m_length;
		public float speed => m_speed;
		public float speedMultiplier => 1f;
		public bool loop => true;
		public int tagHash => 0;
	}

	public class Animator : Behaviour
	{
		const float StateLength = 1f;

		// per layer: the state playing and the animator time at which it started
		Dictionary<int, string> m_state = new Dictionary<int, string>();
		Dictionary<int, int> m_stateHash = new Dictionary<int, int>();
		Dictionary<int, float> m_stateStart = new Dictionary<int, float>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, int> m_ints = new Dictionary<string, int>();
		Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
		HashSet<string> m_triggers = new HashSet<string>();

		float m_speed = 1f;
		// animator-local clock, advanced by Time.time x speed between reads
		float m_clock;
		float m_clockRead = float.NaN;

		public RuntimeAnimatorController runtimeAnimatorController;
		public bool applyRootMotion;
		public int layerCount => 1;

		public float speed
		{
			get { return m_speed; }
			set { Clock(); m_speed = value; }
		}

		float Clock()
		{
			float now = Time.time;
			if (!float.IsNaN(m_clockRead)) m_clock += (now - m_clockRead) * m_speed;
			m_clockRead = now;
			return m_clock;
		}

		void Unshare()
		{
			// a copied animator (Instantiate) must not share its stores with the original
			if (ReferenceEquals(m_owner, this)) return;
			m_owner = this;
			m_state = new Dictionary<int, string>(m_state);
			m_stateHash = new Dictionary<int, int>(m_stateHash);
			m_stateStart = new Dictionary<int, float>(m_stateStart);
			m_floats = new Dictionary<string, float>(m_floats);
			m_ints = new Dictionary<string, int>(m_ints);
			m_bools = new Dictionary<string, bool>(m_bools);
			m_triggers = new HashSet<string>(m_triggers);
		}

		Animator m_owner;

		static int Layer(int layer) => layer < 0 ? 0 : layer;

		void Record(string stateName, int hash, int layer, float startOffset, bool restartIfSame)
		{
			Unshare();
			float now = Clock();
			layer = Layer(layer);
			bool same = m_stateHash.TryGetValue(layer, out int cur) && cur == hash;
			m_state[layer] = stateName;
			m_stateHash[layer] = hash;
			if (!same || restartIfSame || !m_stateStart.ContainsKey(layer)) m_stateStart[layer] = now - startOffset;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Record(stateName, StringToHash(stateName), layer, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength, !float.IsNegativeInfinity(normalizedTime));
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Record(NameOf(stateNameHash), stateNameHash, layer, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength, !float.IsNegativeInfinity(normalizedTime));
		}

		public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			Record(stateName, StringToHash(stateName), layer, float.IsNegativeInfinity(fixedTime) ? 0f : fixedTime, !float.IsNegativeInfinity(fixedTime));
		}

		public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			Record(NameOf(stateNameHash), stateNameHash, layer, float.IsNegativeInfinity(fixedTime) ? 0f : fixedTime, !float.IsNegativeInfinity(fixedTime));
		}

		// no blending in the stand-in: the new state starts at once
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
		{
			Play(stateName, layer, normalizedTimeOffset);
		}

		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
		{
			PlayInFixedTime(stateName, layer, fixedTimeOffset);
		}

		string NameOf(int hash)
		{
			foreach (var kv in m_stateHash) if (kv.Value == hash && m_state.TryGetValue(kv.Key, out string n)) return n;
			return string.Empty;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			int layer = Layer(layerIndex);
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_length = StateLength;
			info.m_speed = m_speed;
			if (m_state.TryGetValue(layer, out string n))
			{
				info.m_name = n;
				info.m_hash = m_stateHash[layer];
				info.m_normalizedTime = (Clock() - m_stateStart[layer]) / StateLength;
			}
			else
			{
				info.m_name = string.Empty;
				info.m_hash = 0;
			}
			return info;
		}

		// the name of the state last played on the layer (stand-in helper for tests and hosts)
		public string currentStateName => m_state.TryGetValue(0, out string n) ? n : string.Empty;

		public void SetTrigger(string name) { Unshare(); m_triggers.Add(name); }
		public void SetTrigger(int id) { SetTrigger(IdName(id)); }
		public void ResetTrigger(string name) { Unshare(); m_triggers.Remove(name); }
		public void ResetTrigger(int id) { ResetTrigger(IdName(id)); }
		public void SetBool(string name, bool value) { Unshare(); m_bools[name] = value; }
		public void SetBool(int id, bool value) { SetBool(IdName(id), value); }
		public bool GetBool(string name) => m_bools.TryGetValue(name, out bool v) ? v : m_triggers.Contains(name);
		public bool GetBool(int id) => GetBool(IdName(id));
		public void SetInteger(string name, int value) { Unshare(); m_ints[name] = value; }
		public void SetInteger(int id, int value) { SetInteger(IdName(id), value); }
		public int GetInteger(string name) => m_ints.TryGetValue(name, out int v) ? v : 0;
		public int GetInteger(int id) => GetInteger(IdName(id));
		public void SetFloat(string name, float value) { Unshare(); m_floats[name] = value; }
		public void SetFloat(int id, float value) { SetFloat(IdName(id), value); }
		public float GetFloat(string name) => m_floats.TryGetValue(name, out float v) ? v : 0f;
		public float GetFloat(int id) => GetFloat(IdName(id));

		static Dictionary<int, string> s_hashNames = new Dictionary<int, string>();

		static string IdName(int id) => s_hashNames.TryGetValue(id, out string n) ? n : "#" + id;

		// CRC-32 of the name, as the engine hashes state and parameter names
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			int h = (int)~crc;
			s_hashNames[h] = name;
			return h;
		}
	}
}

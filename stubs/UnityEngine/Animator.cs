// A stand-in for the game engine's API (UnityEngine.Animator): no clips are sampled. Play/PlayInFixedTime
// record the state now playing on a layer and when it started. GetCurrentAnimatorStateInfo reports the recorded
// state; a state lasts 1 second at speed 1 and loops.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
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
	}

	public class Animator : Behaviour
	{
		const float StateLength = 1f;

		// per layer: the state playing and the animator time at which it started
		Dictionary<int, string> m_state = new Dictionary<int, string>();
		Dictionary<int, int> m_stateHash = new Dictionary<int, int>();
		Dictionary<int, float> m_stateStart = new Dictionary<int, float>();

		float m_speed = 1f;
		// animator-local clock, advanced by Time.time x speed between reads
		float m_clock;
		float m_clockRead = float.NaN;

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

		public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
		{
			Record(stateName, StringToHash(stateName), layer, float.IsNegativeInfinity(fixedTime) ? 0f : fixedTime, !float.IsNegativeInfinity(fixedTime));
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

		static Dictionary<int, string> s_hashNames = new Dictionary<int, string>();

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

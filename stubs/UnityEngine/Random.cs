// A stand-in for the game engine's API (UnityEngine.Random): a deterministic seeded xorshift128 generator.
// Range(int, int) excludes max; Range(float, float) and value include both ends. The state starts as InitState(0).
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			internal uint s0, s1, s2, s3;
		}

		/// <summary>
		/// Every run starts from seed 0, so sequences repeat between runs; the engine seeds its
		/// generator randomly at startup.
		/// </summary>
		static State current = Seeded(0);

		static State Seeded(int seed)
		{
			State s;
			s.s0 = (uint)seed;
			s.s1 = s.s0 * 1812433253u + 1u;
			s.s2 = s.s1 * 1812433253u + 1u;
			s.s3 = s.s2 * 1812433253u + 1u;
			return s;
		}

		public static void InitState(int seed) { current = Seeded(seed); }

		public static State state
		{
			get { return current; }
			set { current = value; }
		}

		internal static void ResetState() { current = Seeded(0); }

		static uint NextUInt()
		{
			uint t = current.s0;
			t ^= t << 11;
			t ^= t >> 8;
			current.s0 = current.s1;
			current.s1 = current.s2;
			current.s2 = current.s3;
			current.s3 = current.s3 ^ (current.s3 >> 19) ^ t;
			return current.s3;
		}

		public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

		public static float Range(float minInclusive, float maxInclusive)
		{
			float t = value;
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (minInclusive < maxExclusive)
				return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
			return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
		}
	}
}

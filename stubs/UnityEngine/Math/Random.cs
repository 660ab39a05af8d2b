// Stand-in for the engine's Random: a seedable xorshift generator behind Range (int: max exclusive, float: both ends inclusive).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed)
		{
			// Spread the seed over the four state words (xorshift must not start all zero).
			uint z = (uint)seed;
			s0 = z = z * 1812433253u + 1u;
			s1 = z = z * 1812433253u + 1u;
			s2 = z = z * 1812433253u + 1u;
			s3 = z * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// A float between min and max, both included.
		public static float Range(float min, float max)
		{
			float t = Next() / (float)uint.MaxValue;
			return min + (max - min) * t;
		}

		// An int from min up to but not including max; min itself when the two are equal.
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (min < max)
			{
				return (int)(min + (long)(Next() % (ulong)((long)max - min)));
			}
			return (int)(min - (long)(Next() % (ulong)((long)min - max)));
		}
	}
}

// Stand-in for the engine's Mathf: float math helpers and a real 2D gradient (Perlin) noise.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Epsilon = float.Epsilon;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Max(params float[] values)
		{
			if (values.Length == 0)
			{
				return 0f;
			}
			float max = values[0];
			for (int i = 1; i < values.Length; i++)
			{
				if (values[i] > max)
				{
					max = values[i];
				}
			}
			return max;
		}

		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }

		// Rounds halves to even, as the engine does.
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
			{
				return 0f;
			}
			return value > 1f ? 1f : value;
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		public static float InverseLerp(float a, float b, float value)
		{
			return a != b ? Clamp01((value - a) / (b - a)) : 0f;
		}

		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		static readonly int[] perm = BuildPermutation();

		// A fixed shuffle of 0..255 (doubled), so the noise is the same on every run.
		static int[] BuildPermutation()
		{
			int[] p = new int[256];
			for (int i = 0; i < 256; i++)
			{
				p[i] = i;
			}
			uint seed = 0x9E3779B9u;
			for (int i = 255; i > 0; i--)
			{
				seed = seed * 1664525u + 1013904223u;
				int j = (int)((seed >> 8) % (uint)(i + 1));
				int t = p[i];
				p[i] = p[j];
				p[j] = t;
			}
			int[] doubled = new int[512];
			for (int i = 0; i < 512; i++)
			{
				doubled[i] = p[i & 255];
			}
			return doubled;
		}

		static double Fade(double t)
		{
			return t * t * t * (t * (t * 6.0 - 15.0) + 10.0);
		}

		// Dot product of the lattice point's unit gradient (one of 8 directions) with the offset.
		static double Grad(int hash, double x, double y)
		{
			const double d = 0.70710678118654752;
			switch (hash & 7)
			{
				case 0: return x;
				case 1: return -x;
				case 2: return y;
				case 3: return -y;
				case 4: return (x + y) * d;
				case 5: return (x - y) * d;
				case 6: return (-x + y) * d;
				default: return (-x - y) * d;
			}
		}

		// 2D Perlin gradient noise, 0.5 at lattice points, in [0,1].
		public static float PerlinNoise(float x, float y)
		{
			double fx = Math.Floor((double)x);
			double fy = Math.Floor((double)y);
			int xi = (int)((long)fx & 255);
			int yi = (int)((long)fy & 255);
			double xf = x - fx;
			double yf = y - fy;
			double u = Fade(xf);
			double v = Fade(yf);
			int aa = perm[perm[xi] + yi];
			int ab = perm[perm[xi] + yi + 1];
			int ba = perm[perm[xi + 1] + yi];
			int bb = perm[perm[xi + 1] + yi + 1];
			double x1 = Grad(aa, xf, yf) + (Grad(ba, xf - 1.0, yf) - Grad(aa, xf, yf)) * u;
			double x2 = Grad(ab, xf, yf - 1.0) + (Grad(bb, xf - 1.0, yf - 1.0) - Grad(ab, xf, yf - 1.0)) * u;
			double n = x1 + (x2 - x1) * v;
			// The clamp keeps the result in [0,1]; the engine's own noise can come out slightly
			// below 0 or above 1.
			return Clamp01((float)(0.5 + n * 0.70710678118654752));
		}
	}
}

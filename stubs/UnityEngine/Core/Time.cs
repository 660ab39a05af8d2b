// Stand-in for the engine's Time: a fixed step of 1/60 s per frame, scaled by timeScale, advanced by EngineLoop.
using System;

namespace UnityEngine
{
	public static class Time
	{
		private const float Step = 1f / 60f;
		private static float scale = 1f;
		private static int frames;

		public static float deltaTime
		{
			get { return Step * scale; }
		}

		public static float unscaledDeltaTime
		{
			get { return Step; }
		}

		public static float timeScale
		{
			get { return scale; }
			set { scale = Math.Max(0f, value); }
		}

		public static int frameCount
		{
			get { return frames; }
		}

		internal static void Advance()
		{
			frames++;
		}

		internal static void Reset()
		{
			scale = 1f;
			frames = 0;
		}
	}
}

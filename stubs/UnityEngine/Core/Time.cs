// Stand-in for the engine's Time: a fixed step of 1/60 s per frame, scaled by timeScale, advanced by EngineLoop.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		private const float Step = 1f / 60f;
		private static float scale = 1f;
		private static float gameTime;
		private static int frames;
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		public static float deltaTime
		{
			get { return Step * scale; }
		}

		public static float unscaledDeltaTime
		{
			get { return Step; }
		}

		// Game time at the start of the current frame.
		public static float time
		{
			get { return gameTime; }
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

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static void Advance()
		{
			gameTime += deltaTime;
			frames++;
		}

		internal static void Reset()
		{
			scale = 1f;
			gameTime = 0f;
			frames = 0;
		}
	}
}

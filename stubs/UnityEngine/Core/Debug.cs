// Stand-in for the engine's Debug: Log and LogWarning to standard output, LogError and LogException to standard error; drawing and pausing do nothing headless.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		private static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message)
		{
			Console.Out.WriteLine(Text(message));
		}

		public static void LogWarning(object message)
		{
			Console.Out.WriteLine("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + Text(message));
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
		}

		// Headless: no scene view to draw the line in.
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
		{
		}

		// Headless: there is no editor to pause.
		public static void Break()
		{
		}
	}
}

// Stand-in for the engine's Application: the data folder (GAME_DATA_PATH or a folder under the home), Quit for the frame loop, and headless answers.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		private static string dataFolder;

		// GAME_DATA_PATH when set, else ~/.local/share/game-data; created if missing.
		public static string persistentDataPath
		{
			get
			{
				if (dataFolder == null)
				{
					string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), ".local", "share", "game-data");
					}
					Directory.CreateDirectory(path);
					dataFolder = path;
				}
				return dataFolder;
			}
		}

		public static int targetFrameRate { get; set; } = -1;

		// The headless player never loses focus.
		public static bool isFocused
		{
			get { return true; }
		}

		// Asks EngineLoop.Run to stop after the current frame.
		public static void Quit()
		{
			EngineLoop.quitRequested = true;
		}

		// Headless: logs the address, opens nothing.
		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL (not opened, headless): " + url);
		}
	}
}

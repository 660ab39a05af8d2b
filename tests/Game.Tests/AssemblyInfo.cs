using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in keeps one scene and one frame loop, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestData
{
	/// <summary>The game's data folder (saves, preferences) is a fresh one under the temp folder.</summary>
	[ModuleInitializer]
	internal static void UseTempDataFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
	}
}

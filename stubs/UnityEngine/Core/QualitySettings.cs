// Stand-in for the engine's QualitySettings, ShadowQuality and ShadowResolution: the quality levels with their names, and the shadow and display settings, held as set.
namespace UnityEngine
{
	public enum ShadowQuality
	{
		Disable,
		HardOnly,
		All
	}

	public enum ShadowResolution
	{
		Low,
		Medium,
		High
	}

	public static class QualitySettings
	{
		private static readonly string[] levelNames = { "Low", "Medium", "High", "Ultra" };
		// Nothing sets the level here, so the player stays at its default one.
		private static readonly int level = 2;

		public static string[] names
		{
			get { return (string[])levelNames.Clone(); }
		}

		public static int GetQualityLevel()
		{
			return level;
		}

		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;

		public static int shadowCascades { get; set; } = 2;

		public static float shadowDistance { get; set; } = 150f;

		public static int vSyncCount { get; set; } = 1;

		public static float lodBias { get; set; } = 1f;
	}
}

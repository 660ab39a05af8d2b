// Stand-in for the engine's Screen and Resolution: a headless display of fixed resolution 1920 x 1080 at 60 Hz; SetResolution sets the window size it reports.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class Screen
	{
		private static Resolution Display
		{
			get
			{
				Resolution r;
				r.width = 1920;
				r.height = 1080;
				r.refreshRate = 60;
				return r;
			}
		}

		private static int windowWidth = 1920;
		private static int windowHeight = 1080;

		public static int width
		{
			get { return windowWidth; }
		}

		public static int height
		{
			get { return windowHeight; }
		}

		// The display's own mode.
		public static Resolution currentResolution
		{
			get { return Display; }
		}

		// The display supports its one mode.
		public static Resolution[] resolutions
		{
			get { return new Resolution[] { Display }; }
		}

		// Sets the window size; headless, full screen or not looks the same.
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			windowWidth = width;
			windowHeight = height;
		}
	}
}

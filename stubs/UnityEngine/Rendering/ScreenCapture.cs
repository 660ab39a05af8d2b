// Stand-in for the engine's ScreenCapture: nothing is drawn headless, so a capture is a blank texture of the screen's size.
namespace UnityEngine
{
	public static class ScreenCapture
	{
		public static Texture2D CaptureScreenshotAsTexture()
		{
			return new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
		}
	}
}

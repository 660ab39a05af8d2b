// Stand-in for the engine's Cursor and CursorMode: holds the cursor image that was set; headless, nothing is shown.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto
	}

	public static class Cursor
	{
		internal static Texture2D texture;
		internal static Vector2 hotspot;
		internal static CursorMode mode;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
			mode = cursorMode;
		}
	}
}

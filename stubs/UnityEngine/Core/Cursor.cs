// Stand-in for the engine's Cursor and CursorMode: headless, no cursor is shown.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto
	}

	public static class Cursor
	{
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}

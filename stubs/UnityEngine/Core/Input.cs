// Stand-in for the engine's Input and KeyCode: headless, no key or button is ever pressed and the mouse rests at the screen centre.
namespace UnityEngine
{
	public enum KeyCode
	{
		None,
		Return,
		Escape,
		LeftShift,
		RightShift,
		LeftControl,
		RightControl,
		LeftAlt,
		RightAlt,
		Mouse0,
		Mouse1
	}

	public static class Input
	{
		public static Vector3 mousePosition
		{
			get { return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f); }
		}

		public static bool GetKey(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return false;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}
	}
}

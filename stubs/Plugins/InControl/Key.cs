// Stand-in for InControl's Key: the keyboard keys a key binding can name, with readable names.
using System.Text;

namespace InControl
{
	public enum Key
	{
		Shift, Alt, Control,
		LeftShift, LeftAlt,
		Escape,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F12,
		Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Backquote, Minus, Equals, Backspace, Tab, Comma, Period, Space,
		Delete,
		LeftArrow, UpArrow, RightArrow, DownArrow
	}

	static class KeyNames
	{
		public static string Name(Key key)
		{
			switch (key)
			{
				case Key.Backquote: return "`";
				case Key.Minus: return "-";
				case Key.Equals: return "=";
				case Key.Comma: return ",";
				case Key.Period: return ".";
			}
			string name = key.ToString();
			if (name.Length == 4 && name.StartsWith("Key"))
			{
				return name.Substring(3);
			}
			// Split the remaining names at their capitals: "LeftShift" reads "Left Shift".
			StringBuilder words = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				if (i > 0 && char.IsUpper(name[i]))
				{
					words.Append(' ');
				}
				words.Append(name[i]);
			}
			return words.ToString();
		}
	}
}

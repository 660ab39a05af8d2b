// Stand-in for InControl's Key: the keyboard keys a key binding can name, with readable names.
using System.Text;

namespace InControl
{
	public enum Key
	{
		None,
		Shift, Alt, Command, Control,
		LeftShift, LeftAlt, LeftCommand, LeftControl,
		RightShift, RightAlt, RightCommand, RightControl,
		Escape,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Backquote, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash,
		Semicolon, Quote, Return, Comma, Period, Slash, Space,
		Insert, Delete, Home, End, PageUp, PageDown,
		LeftArrow, UpArrow, RightArrow, DownArrow,
		Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
		PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod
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
				case Key.LeftBracket: return "[";
				case Key.RightBracket: return "]";
				case Key.Backslash: return "\\";
				case Key.Semicolon: return ";";
				case Key.Quote: return "'";
				case Key.Comma: return ",";
				case Key.Period: return ".";
				case Key.Slash: return "/";
				case Key.PadDivide: return "Num /";
				case Key.PadMultiply: return "Num *";
				case Key.PadMinus: return "Num -";
				case Key.PadPlus: return "Num +";
				case Key.PadEnter: return "Num Enter";
				case Key.PadPeriod: return "Num .";
			}
			string name = key.ToString();
			if (name.Length == 4 && name.StartsWith("Key"))
			{
				return name.Substring(3);
			}
			if (name.Length == 4 && name.StartsWith("Pad"))
			{
				return "Num " + name.Substring(3);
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

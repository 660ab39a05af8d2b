// Stand-in for InControl's BindingSource: one control bound to an action, with readable names and value equality.
namespace InControl
{
	public abstract class BindingSource
	{
		public abstract string Name { get; }

		// The text form that PlayerActionSet.Save writes and Load reads back.
		internal abstract string SaveToken { get; }

		internal static BindingSource FromSaveToken(string token)
		{
			int colon = token.IndexOf(':');
			if (colon < 0)
			{
				return null;
			}
			string kind = token.Substring(0, colon);
			string control = token.Substring(colon + 1);
			if (kind == "Mouse")
			{
				Mouse mouse;
				if (System.Enum.TryParse(control, out mouse))
				{
					return new MouseBindingSource(mouse);
				}
			}
			else if (kind == "Key")
			{
				string[] parts = control.Split('+');
				Key[] keys = new Key[parts.Length];
				for (int i = 0; i < parts.Length; i++)
				{
					if (!System.Enum.TryParse(parts[i], out keys[i]))
					{
						return null;
					}
				}
				return new KeyBindingSource(keys);
			}
			return null;
		}

		public abstract override bool Equals(object obj);

		public abstract override int GetHashCode();
	}
}

// Stand-in for InControl's KeyCombo: a set of keys held together, compared regardless of order.
using System;
using System.Collections.Generic;

namespace InControl
{
	public struct KeyCombo : IEquatable<KeyCombo>
	{
		readonly Key[] keys;

		/// <summary>
		/// This stub keeps only the keys that must be held, while InControl's KeyCombo can also
		/// hold excluded keys.
		/// </summary>
		public KeyCombo(params Key[] keys)
		{
			List<Key> distinct = new List<Key>();
			foreach (Key key in keys)
			{
				if (!distinct.Contains(key))
				{
					distinct.Add(key);
				}
			}
			this.keys = distinct.ToArray();
		}

		internal Key[] Keys
		{
			get { return keys ?? new Key[0]; }
		}

		internal string Name
		{
			get
			{
				List<string> names = new List<string>();
				foreach (Key key in Keys)
				{
					names.Add(KeyNames.Name(key));
				}
				return string.Join(" + ", names);
			}
		}

		public bool Equals(KeyCombo other)
		{
			Key[] mine = Keys;
			Key[] theirs = other.Keys;
			if (mine.Length != theirs.Length)
			{
				return false;
			}
			foreach (Key key in mine)
			{
				if (Array.IndexOf(theirs, key) < 0)
				{
					return false;
				}
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is KeyCombo other && Equals(other);
		}

		public override int GetHashCode()
		{
			// Order-independent, as equality is.
			int hash = 0;
			foreach (Key key in Keys)
			{
				hash ^= ((int)key + 1) * 397;
			}
			return hash;
		}

		public static bool operator ==(KeyCombo a, KeyCombo b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(KeyCombo a, KeyCombo b)
		{
			return !a.Equals(b);
		}
	}
}

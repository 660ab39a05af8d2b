// Stand-in for the engine's PlayerPrefs: typed key/value pairs kept in the file PlayerPrefs.txt in Application.persistentDataPath, loaded on first use and written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each entry: a type letter (i, f, s) and the value in invariant text.
		private static Dictionary<string, KeyValuePair<char, string>> entries;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		public static bool HasKey(string key)
		{
			return Entries().ContainsKey(key);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string s = Get(key, 'i');
			int v;
			return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string s = Get(key, 'f');
			float v;
			return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, 's') ?? defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static void SetString(string key, string value)
		{
			Set(key, 's', value ?? "");
		}

		private static string Get(string key, char type)
		{
			KeyValuePair<char, string> e;
			return Entries().TryGetValue(key, out e) && e.Key == type ? e.Value : null;
		}

		private static void Set(string key, char type, string value)
		{
			Entries()[key] = new KeyValuePair<char, string>(type, value);
			// Each Set here rewrites the whole file at once, through a temporary file moved over
			// the old one; Unity's PlayerPrefs instead writes to disk on application quit or when
			// PlayerPrefs.Save is called.
			Write();
		}

		private static Dictionary<string, KeyValuePair<char, string>> Entries()
		{
			if (entries == null)
			{
				entries = new Dictionary<string, KeyValuePair<char, string>>();
				if (File.Exists(FilePath))
				{
					foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
					{
						string[] parts = line.Split('\t');
						if (parts.Length == 3 && parts[0].Length == 1)
						{
							entries[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
						}
					}
				}
			}
			return entries;
		}

		private static void Write()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> e in entries)
			{
				sb.Append(e.Value.Key).Append('\t').Append(Escape(e.Key)).Append('\t').Append(Escape(e.Value.Value)).Append('\n');
			}
			string temp = FilePath + ".tmp";
			File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
			File.Move(temp, FilePath, true);
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}

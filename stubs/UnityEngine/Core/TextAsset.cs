// Stand-in for the engine's TextAsset: the contents of a text file loaded through Resources, read as text.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] data;

		internal TextAsset() : this("", new byte[0])
		{
		}

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		// The bytes as UTF-8 text, without a byte order mark.
		public string text
		{
			get
			{
				int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, start, data.Length - start);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}

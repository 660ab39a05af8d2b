// Stand-in for the engine's Shader: a blank shader asset and the stable property name to id table.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

		// A blank shader: the placeholder for missing art.
		private Shader()
		{
		}

		/// <summary>A distinct id per property name, the same for the whole run.</summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!propertyIds.TryGetValue(name, out id))
			{
				id = propertyIds.Count + 1;
				propertyIds[name] = id;
			}
			return id;
		}
	}
}

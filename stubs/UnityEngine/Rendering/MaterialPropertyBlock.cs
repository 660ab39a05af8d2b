// Stand-in for the engine's MaterialPropertyBlock: per-draw property values held by property id.
using System.Collections.Generic;

namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		private readonly Dictionary<int, ComputeBuffer> buffers = new Dictionary<int, ComputeBuffer>();

		public void SetBuffer(int nameID, ComputeBuffer value)
		{
			buffers[nameID] = value;
		}
	}
}

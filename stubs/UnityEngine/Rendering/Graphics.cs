// Stand-in for the engine's Graphics: draw calls checked as the engine checks them; headless, so nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset, MaterialPropertyBlock properties, ShadowCastingMode castShadows)
		{
			if (mesh == null)
			{
				throw new ArgumentNullException("mesh");
			}
			if (material == null)
			{
				throw new ArgumentNullException("material");
			}
			if (bufferWithArgs == null)
			{
				throw new ArgumentNullException("bufferWithArgs");
			}
			if (submeshIndex < 0 || submeshIndex >= mesh.subMeshCount)
			{
				throw new ArgumentOutOfRangeException("submeshIndex");
			}
		}
	}
}

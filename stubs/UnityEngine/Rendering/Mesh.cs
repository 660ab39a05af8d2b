// Stand-in for the engine's Mesh: vertex, normal, uv and index data with real normal calculation; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] vertexArray = new Vector3[0];
		private Vector3[] normalArray = new Vector3[0];
		private Vector2[] uvArray = new Vector2[0];
		// One index list per submesh; a new mesh has one empty submesh.
		private List<int[]> submeshes = new List<int[]> { new int[0] };

		/// <summary>The mesh filter whose own instance this is (made by MeshFilter.mesh), or null for a shared mesh.</summary>
		[NonSerialized] internal MeshFilter instanceOwner;

		public Mesh()
		{
		}

		/// <summary>A copy of the source's data, for MeshFilter.mesh.</summary>
		internal Mesh(Mesh source)
		{
			name = source.name;
			vertexArray = (Vector3[])source.vertexArray.Clone();
			normalArray = (Vector3[])source.normalArray.Clone();
			uvArray = (Vector2[])source.uvArray.Clone();
			submeshes = new List<int[]>();
			foreach (int[] indices in source.submeshes)
			{
				submeshes.Add((int[])indices.Clone());
			}
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set { vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])normalArray.Clone(); }
			set { normalArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvArray.Clone(); }
			set { uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		/// <summary>All submeshes' indices in order; setting makes it one submesh and recalculates the bounds, as the engine does.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] indices in submeshes)
				{
					all.AddRange(indices);
				}
				return all.ToArray();
			}
			set
			{
				int[] indices = value == null ? new int[0] : (int[])value.Clone();
				foreach (int index in indices)
				{
					if (index < 0 || index >= vertexArray.Length)
					{
						throw new ArgumentException("Mesh.triangles: index " + index + " is out of bounds for " + vertexArray.Length + " vertices.");
					}
				}
				submeshes = new List<int[]> { indices };
			}
		}

		public int subMeshCount
		{
			get { return submeshes.Count; }
		}

		public void Clear()
		{
			vertexArray = new Vector3[0];
			normalArray = new Vector3[0];
			uvArray = new Vector2[0];
			submeshes = new List<int[]> { new int[0] };
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			vertexArray = inVertices.ToArray();
		}

		public void SetNormals(List<Vector3> inNormals)
		{
			normalArray = inNormals.ToArray();
		}

		/// <summary>Only the first uv channel exists here.</summary>
		public void SetUVs(int channel, List<Vector2> uvs)
		{
			if (channel != 0)
			{
				throw new ArgumentOutOfRangeException("channel", "Only uv channel 0 is held by this stand-in.");
			}
			uvArray = uvs.ToArray();
		}

		public uint GetIndexCount(int submesh)
		{
			return (uint)Submesh(submesh).Length;
		}

		public uint GetIndexStart(int submesh)
		{
			Submesh(submesh);
			uint start = 0;
			for (int i = 0; i < submesh; i++)
			{
				start += (uint)submeshes[i].Length;
			}
			return start;
		}

		/// <summary>Indices here are always stored relative to vertex 0.</summary>
		public uint GetBaseVertex(int submesh)
		{
			Submesh(submesh);
			return 0;
		}

		/// <summary>Each vertex gets the normalised sum of the (area-weighted) face normals of the triangles that use it.</summary>
		public void RecalculateNormals()
		{
			Vector3[] sums = new Vector3[vertexArray.Length];
			foreach (int[] indices in submeshes)
			{
				for (int i = 0; i + 2 < indices.Length; i += 3)
				{
					int a = indices[i];
					int b = indices[i + 1];
					int c = indices[i + 2];
					// Clockwise triangles face the viewer in the engine's left-handed space; the
					// cross product's length is twice the area, which gives the weighting.
					Vector3 face = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
					sums[a] += face;
					sums[b] += face;
					sums[c] += face;
				}
			}
			for (int i = 0; i < sums.Length; i++)
			{
				sums[i] = sums[i].normalized;
			}
			normalArray = sums;
		}

		// Bounds serve culling, which does not happen here.
		public void RecalculateBounds()
		{
		}

		private int[] Submesh(int submesh)
		{
			if (submesh < 0 || submesh >= submeshes.Count)
			{
				throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
			}
			return submeshes[submesh];
		}
	}
}

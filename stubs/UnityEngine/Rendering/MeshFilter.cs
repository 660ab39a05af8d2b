// Stand-in for the engine's MeshFilter: the mesh a renderer would draw, with the engine's own-instance rule for MeshFilter.mesh.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		private Mesh shared;
		private bool sharedAssigned;

		/// <summary>
		/// The mesh as assigned. On a placeholder object, where the prefab's mesh is missing art, it
		/// is a blank mesh until one is assigned.
		/// </summary>
		public Mesh sharedMesh
		{
			get
			{
				if (shared == null && !sharedAssigned && gameObject != null && gameObject.isPlaceholder)
				{
					shared = new Mesh();
				}
				return shared;
			}
			set
			{
				shared = value;
				sharedAssigned = true;
			}
		}

		/// <summary>
		/// This filter's own mesh: the first read copies the shared mesh (or makes an empty one if
		/// there is none) into an instance that becomes the shared mesh.
		/// </summary>
		public Mesh mesh
		{
			get
			{
				Mesh source = sharedMesh;
				if (source == null || source.instanceOwner != this)
				{
					Mesh instance = source == null ? new Mesh() : new Mesh(source);
					instance.name = (source == null ? "" : source.name) + " Instance";
					instance.instanceOwner = this;
					shared = instance;
					return instance;
				}
				return source;
			}
			set
			{
				// An assigned mesh counts as this filter's own, so reading it back gives the same mesh.
				shared = value;
				sharedAssigned = true;
				if (value != null)
				{
					value.instanceOwner = this;
				}
			}
		}
	}
}

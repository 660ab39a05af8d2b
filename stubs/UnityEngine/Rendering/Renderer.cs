// Stand-in for the engine's Renderer and MeshRenderer: on/off state and the material, with the engine's own-instance rule for Renderer.material; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		private bool isEnabled = true;
		private Material shared;
		private bool sharedAssigned;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		/// <summary>
		/// The material as assigned. On a placeholder object, where the prefab's material is missing
		/// art, it is a blank material until one is assigned.
		/// </summary>
		public Material sharedMaterial
		{
			get
			{
				if (shared == null && !sharedAssigned && gameObject != null && gameObject.isPlaceholder)
				{
					shared = new Material();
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
		/// This renderer's own material: the first read copies the shared material into an instance
		/// that becomes the shared material; later reads return it. Null while there is no material.
		/// </summary>
		public Material material
		{
			get
			{
				Material source = sharedMaterial;
				if (source != null && source.instanceOwner != this)
				{
					Material instance = new Material(source);
					instance.name = source.name + " (Instance)";
					instance.instanceOwner = this;
					shared = instance;
					return instance;
				}
				return source;
			}
		}

		/// <summary>The world-space box around what this renderer draws (for LODGroup).</summary>
		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}
	}

	public class MeshRenderer : Renderer
	{
		/// <summary>The mesh filter's mesh bounds carried through this object's transform.</summary>
		internal override Bounds WorldBounds()
		{
			MeshFilter filter = gameObject.GetComponent<MeshFilter>();
			Mesh mesh = filter == null ? null : filter.sharedMesh;
			if (mesh == null)
			{
				return base.WorldBounds();
			}
			Bounds local = mesh.bounds;
			Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(
					(i & 1) == 0 ? local.min.x : local.max.x,
					(i & 2) == 0 ? local.min.y : local.max.y,
					(i & 4) == 0 ? local.min.z : local.max.z);
				Vector3 world = transform.TransformPoint(corner);
				min = Vector3.Min(min, world);
				max = Vector3.Max(max, world);
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}
}

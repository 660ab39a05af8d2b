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
	}

	public class MeshRenderer : Renderer
	{
	}
}

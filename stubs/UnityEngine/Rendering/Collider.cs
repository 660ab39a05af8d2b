// Stand-in for the engine's colliders and Rigidbody: their shapes and switches, held; no physics is simulated.
namespace UnityEngine
{
	public class Collider : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}
	}

	public class BoxCollider : Collider
	{
		private Vector3 boxSize = new Vector3(1f, 1f, 1f);

		/// <summary>The box's centre in the object's local space.</summary>
		public Vector3 center { get; set; }

		public Vector3 size
		{
			get { return boxSize; }
			set { boxSize = value; }
		}
	}

	public class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }
	}

	/// <summary>A body that no physics moves here; the game only looks up its transform.</summary>
	public class Rigidbody : Component
	{
	}
}

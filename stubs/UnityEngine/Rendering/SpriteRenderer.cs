// Stand-in for the engine's SpriteRenderer: the sprite, tint and size it holds; nothing is drawn.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		private Color tint = new Color(1f, 1f, 1f, 1f);

		public Sprite sprite { get; set; }

		public Color color
		{
			get { return tint; }
			set { tint = value; }
		}

		/// <summary>The drawn size in world units (used by sliced and tiled sprites).</summary>
		public Vector2 size { get; set; }
	}
}

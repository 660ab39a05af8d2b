// Stand-in for the engine's Sprite: a region of a texture, checked against its size; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Sprite : Object
	{
		// The blank placeholder for missing art: no texture.
		private Sprite()
		{
		}

		public Texture2D texture { get; private set; }

		/// <summary>A sprite on the given part of the texture; pivot is normalised (0.5, 0.5 is the centre).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			if (texture == null)
			{
				throw new ArgumentNullException("texture");
			}
			if (rect.x < 0f || rect.y < 0f || rect.width < 0f || rect.height < 0f || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
			{
				throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a texture of size (" + texture.width + ", " + texture.height + ").");
			}
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			return sprite;
		}
	}
}

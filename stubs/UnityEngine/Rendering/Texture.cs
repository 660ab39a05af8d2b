// Stand-in for the engine's Texture and Texture2D: a size; no pixels are held and nothing is uploaded to a graphics device.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		protected Texture()
		{
		}

		public int width { get; protected set; }

		public int height { get; protected set; }
	}

	public enum TextureFormat
	{
		RGBA32 = 4
	}

	public class Texture2D : Texture
	{
		// The blank placeholder for missing art: size 0 by 0.
		private Texture2D()
		{
		}

		// Every format and mip setting gives the same headless texture: only the size is kept.
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			if (width <= 0 || height <= 0)
			{
				throw new ArgumentException("Texture2D: width and height must be greater than 0.");
			}
			this.width = width;
			this.height = height;
		}
	}
}

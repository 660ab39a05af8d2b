// Stand-in for the engine's Texture and Texture2D: a size and blank (transparent black) pixels, or the bytes of a loaded PNG; nothing is uploaded to a graphics device.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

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
		// The PNG file given to LoadImage, kept in place of decoded pixels.
		private byte[] loadedPng;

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

		/// <summary>The PNG file given to LoadImage, else the texture's blank pixels as a real PNG file (8-bit RGBA).</summary>
		public byte[] EncodeToPNG()
		{
			if (loadedPng != null)
			{
				return (byte[])loadedPng.Clone();
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
			{
				// Each row is a filter byte (0) followed by width * 4 zero bytes.
				byte[] row = new byte[1 + width * 4];
				for (int y = 0; y < height; y++)
				{
					zlib.Write(row, 0, row.Length);
				}
			}
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Takes the size from a PNG file's header and keeps the file; false (texture unchanged) for other data.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data.Length < 24 || data[0] != 137 || Encoding.ASCII.GetString(data, 1, 3) != "PNG" || ReadBigEndian(data, 16) <= 0 || ReadBigEndian(data, 20) <= 0)
			{
				return false;
			}
			width = ReadBigEndian(data, 16);
			height = ReadBigEndian(data, 20);
			loadedPng = (byte[])data.Clone();
			return true;
		}

		private static int ReadBigEndian(byte[] buffer, int offset)
		{
			return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] buffer = new byte[8 + data.Length + 4];
			WriteBigEndian(buffer, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, buffer, 4);
			Array.Copy(data, 0, buffer, 8, data.Length);
			WriteBigEndian(buffer, 8 + data.Length, Crc32(buffer, 4, 4 + data.Length));
			stream.Write(buffer, 0, buffer.Length);
		}

		private static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static uint Crc32(byte[] buffer, int offset, int count)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= buffer[i];
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}
	}
}

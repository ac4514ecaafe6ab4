/*
 * Pixels are stored as 3 bytes each whatever the format, so even an RGBA32 texture encodes as an
 * 8-bit RGB PNG with no alpha, unlike Unity, which keeps the alpha.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

// Engine stand-in: a texture in memory. Nothing is rendered, so the screen it reads is black;
// EncodeToPNG writes a real PNG of its pixels.
namespace UnityEngine
{
	public class Texture2D : Object
	{
		private readonly byte[] mPixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			mPixels = new byte[width * height * 3];
		}

		public int width { get; private set; }
		public int height { get; private set; }

		/// <summary>Copies the screen's pixels in the rectangle; the stand-in's screen holds only black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			Array.Clear(mPixels, 0, mPixels.Length);
		}

		public void Apply() { }

		public byte[] EncodeToPNG()
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			MemoryStream header = new MemoryStream();
			WriteBigEndian(header, (uint)width);
			WriteBigEndian(header, (uint)height);
			header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			MemoryStream data = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
			{
				// Row 0 is the bottom, as in Unity, so rows go out last first to fit PNG's
				// top-down order.
				for (int row = height - 1; row >= 0; row--)
				{
					zlib.WriteByte(0);
					zlib.Write(mPixels, row * width * 3, width * 3);
				}
			}
			WriteChunk(png, "IDAT", data.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] typeBytes = Encoding.ASCII.GetBytes(type);
			WriteBigEndian(stream, (uint)data.Length);
			stream.Write(typeBytes, 0, 4);
			stream.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte[] part in new[] { typeBytes, data })
			{
				foreach (byte b in part)
				{
					crc ^= b;
					for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			WriteBigEndian(stream, crc ^ 0xFFFFFFFF);
		}

		private static void WriteBigEndian(Stream stream, uint value)
		{
			stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
		}
	}
}

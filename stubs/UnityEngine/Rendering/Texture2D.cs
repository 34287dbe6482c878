// Stand-in for the Unity engine's Texture2D: a pixel buffer with real PNG writing; nothing is rendered: no registry serves Unity.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public partial class Texture2D : Texture
	{
		private Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		/// <summary>
		/// mipChain is ignored here: no mipmap levels are made, unlike Unity.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			Reinitialize(width, height);
		}

		public TextureFormat format { get; private set; }

		private void Reinitialize(int w, int h)
		{
			width = Math.Max(w, 0);
			height = Math.Max(h, 0);
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		/// <summary>
		/// Does nothing in this stub; Unity's Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		/// <summary>The source holds no drawn pixels, so the area reads as blank.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
		}

		/// <summary>Writes the pixels as an 8-bit RGBA PNG (rows top first).</summary>
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				for (int y = height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < width; x++)
					{
						Color c = pixels[y * width + x];
						foreach (float f in new[] { c.r, c.g, c.b, c.a })
							z.WriteByte((byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f));
					}
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Reads a PNG's size; 8-bit RGBA images with unfiltered rows (as EncodeToPNG writes) also keep their pixels, others load blank.</summary>
		public bool LoadImage(byte[] data)
		{
			// Unlike Unity, which also decodes JPEG, anything without PNG's signature letters
			// returns false; format is never changed by loading.
			if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
				return false;
			Reinitialize(ReadInt(data, 16), ReadInt(data, 20));
			var idat = new MemoryStream();
			for (int p = 8; p + 12 <= data.Length && ReadInt(data, p) >= 0 && p + 12 + ReadInt(data, p) <= data.Length; p += ReadInt(data, p) + 12)
				if (Encoding.ASCII.GetString(data, p + 4, 4) == "IDAT")
					idat.Write(data, p + 8, ReadInt(data, p));
			if (data[24] != 8 || data[25] != 6)
				return true;
			try
			{
				idat.Position = 0;
				var rows = new MemoryStream();
				using (var z = new ZLibStream(idat, CompressionMode.Decompress))
					z.CopyTo(rows);
				byte[] b = rows.ToArray();
				int stride = width * 4 + 1;
				for (int y = 0; y < height; y++)
				{
					if (b[y * stride] != 0)
						return true;
					for (int x = 0; x < width; x++)
					{
						int i = y * stride + 1 + x * 4;
						pixels[(height - 1 - y) * width + x] = new Color(b[i] / 255f, b[i + 1] / 255f, b[i + 2] / 255f, b[i + 3] / 255f);
					}
				}
			}
			catch (Exception)
			{
			}
			return true;
		}

		private static int ReadInt(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

		private static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[data.Length + 12];
			WriteInt(b, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			WriteInt(b, data.Length + 8, (int)~crc);
			s.Write(b, 0, b.Length);
		}
	}
}

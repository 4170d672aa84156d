// Stand-in for the game engine: textures held in memory as pixels (Texture, Texture2D,
// RenderTexture), with PNG read and written through the standard zlib streams.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Keeps textures in memory as arrays of Color32, bottom row first. Texture2D's LoadImage and
	/// EncodeToPNG pass them through Png, which decodes 8-bit, non-interlaced PNG by undoing each
	/// row's filter. Png encodes every image as unfiltered RGBA rows in a single zlib IDAT chunk.
	/// FilterMode here has only Point and Bilinear, unlike Unity's, which also has Trilinear.
	/// </summary>
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1
	}

	public class Texture : Object
	{
		protected int w;
		protected int h;

		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		internal Texture2D() : this(2, 2)
		{
		}

		internal override Object CloneAsset()
		{
			Texture2D copy = new Texture2D(w, h);
			copy.pixels = (Color32[])pixels.Clone();
			copy.name = name + "(Clone)";
			return copy;
		}

		internal bool Resize(int width, int height)
		{
			w = Math.Max(0, width);
			h = Math.Max(0, height);
			pixels = new Color32[w * h];
			return true;
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length != pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		// uploads to the graphics card; there is none, the pixels are kept as they are
		public void Apply()
		{
		}

		// Reads a PNG image into the texture; false (and the texture unchanged) for other data.
		public bool LoadImage(byte[] data)
		{
			int width, height;
			Color32[] read;
			if (!Png.TryDecode(data, out width, out height, out read))
				return false;
			w = width;
			h = height;
			pixels = read;
			return true;
		}

		internal byte[] EncodeToPNG()
		{
			return Png.Encode(w, h, pixels);
		}
	}

	// PNG: 8-bit grey, grey+alpha, RGB, RGBA and palette images, not interlaced.
	internal static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] crcTable;

		internal static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
		{
			width = height = 0;
			pixels = null;
			if (data == null || data.Length < 8)
				return false;
			for (int i = 0; i < 8; i++)
			{
				if (data[i] != Signature[i])
					return false;
			}
			int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
			byte[] palette = null, alphas = null;
			MemoryStream idat = new MemoryStream();
			while (pos + 8 <= data.Length)
			{
				int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
				string type = Encoding.ASCII.GetString(data, pos + 4, 4);
				int body = pos + 8;
				if (len < 0 || body + len > data.Length)
					return false;
				if (type == "IHDR")
				{
					width = (data[body] << 24) | (data[body + 1] << 16) | (data[body + 2] << 8) | data[body + 3];
					height = (data[body + 4] << 24) | (data[body + 5] << 16) | (data[body + 6] << 8) | data[body + 7];
					bitDepth = data[body + 8];
					colorType = data[body + 9];
					interlace = data[body + 12];
				}
				else if (type == "PLTE")
				{
					palette = new byte[len];
					Array.Copy(data, body, palette, 0, len);
				}
				else if (type == "tRNS")
				{
					alphas = new byte[len];
					Array.Copy(data, body, alphas, 0, len);
				}
				else if (type == "IDAT")
					idat.Write(data, body, len);
				else if (type == "IEND")
					break;
				pos = body + len + 4;
			}
			if (width <= 0 || height <= 0 || bitDepth != 8 || interlace != 0)
				return false;
			int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
			if (channels == 0 || (colorType == 3 && palette == null))
				return false;
			byte[] raw;
			try
			{
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
				using (MemoryStream outStream = new MemoryStream())
				{
					z.CopyTo(outStream);
					raw = outStream.ToArray();
				}
			}
			catch (InvalidDataException)
			{
				return false;
			}
			int stride = width * channels;
			if (raw.Length < (stride + 1) * height)
				return false;
			byte[] prev = new byte[stride], cur = new byte[stride];
			pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				int rowStart = y * (stride + 1);
				byte filter = raw[rowStart];
				for (int x = 0; x < stride; x++)
				{
					int a = x >= channels ? cur[x - channels] : 0;
					int b = prev[x];
					int c = x >= channels ? prev[x - channels] : 0;
					int v = raw[rowStart + 1 + x];
					switch (filter)
					{
						case 1: v += a; break;
						case 2: v += b; break;
						case 3: v += (a + b) / 2; break;
						case 4: v += Paeth(a, b, c); break;
					}
					cur[x] = (byte)v;
				}
				// PNG rows run top down; the texture's run bottom up
				int row = height - 1 - y;
				for (int x = 0; x < width; x++)
				{
					int o = x * channels;
					Color32 px;
					switch (colorType)
					{
						case 0: px = new Color32(cur[o], cur[o], cur[o], 255); break;
						case 2: px = new Color32(cur[o], cur[o + 1], cur[o + 2], 255); break;
						case 3:
							int idx = cur[o];
							px = new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], alphas != null && idx < alphas.Length ? alphas[idx] : (byte)255);
							break;
						case 4: px = new Color32(cur[o], cur[o], cur[o], cur[o + 1]); break;
						default: px = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]); break;
					}
					pixels[row * width + x] = px;
				}
				byte[] t = prev;
				prev = cur;
				cur = t;
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
				return a;
			return pb <= pc ? b : c;
		}

		internal static byte[] Encode(int width, int height, Color32[] pixels)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}
			MemoryStream png = new MemoryStream();
			png.Write(Signature, 0, 8);
			byte[] ihdr = new byte[13];
			WriteInt(ihdr, 0, width);
			WriteInt(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] body)
		{
			byte[] len = new byte[4];
			WriteInt(len, 0, body.Length);
			s.Write(len, 0, 4);
			byte[] typeAndBody = new byte[4 + body.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typeAndBody, 0);
			Array.Copy(body, 0, typeAndBody, 4, body.Length);
			s.Write(typeAndBody, 0, typeAndBody.Length);
			byte[] crc = new byte[4];
			WriteInt(crc, 0, (int)Crc(typeAndBody));
			s.Write(crc, 0, 4);
		}

		static uint Crc(byte[] data)
		{
			if (crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
	}
}

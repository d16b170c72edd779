// Stand-in for UnityEngine's textures: Texture, Texture2D (keeps its pixels; ReadPixels takes the
// active render target, which holds nothing drawn, so black; EncodeToPNG writes a real PNG) and
// RenderTexture (a target that keeps its size only).
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture : Object
	{
		protected int m_Width, m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public class Texture2D : Texture
	{
		Color32[] m_Pixels;
		TextureFormat m_Format;

		// A blank placeholder texture.
		Texture2D() : this(1, 1) { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			m_Format = format;
			m_Pixels = new Color32[width * height];
		}

		/// <summary>Copies the rectangle of the active render target to (destX, destY); nothing is
		/// drawn here, so the pixels read are opaque black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int w = (int)source.width, h = (int)source.height;
			for (int y = destY; y < destY + h && y < m_Height; y++)
				for (int x = destX; x < destX + w && x < m_Width; x++)
					if (x >= 0 && y >= 0) m_Pixels[y * m_Width + x] = new Color32(0, 0, 0, 255);
		}

		public void Apply() { }

		/// <summary>The pixels as a PNG file (rows top first, as PNG stores them).</summary>
		public byte[] EncodeToPNG()
		{
			bool alpha = m_Format != TextureFormat.RGB24;
			int bpp = alpha ? 4 : 3;
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + m_Width * bpp];
				for (int y = m_Height - 1; y >= 0; y--)
				{
					for (int x = 0; x < m_Width; x++)
					{
						Color32 c = m_Pixels[y * m_Width + x];
						int o = 1 + x * bpp;
						row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b;
						if (alpha) row[o + 3] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			WriteInt(ihdr, 0, m_Width);
			WriteInt(ihdr, 4, m_Height);
			ihdr[8] = 8;
			ihdr[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", ihdr);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteInt(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
			foreach (byte b in data) crc = Crc(crc, b);
			byte[] tail = new byte[4];
			WriteInt(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			s.Write(tail, 0, 4);
		}

		static uint Crc(uint crc, byte b)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			return crc;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
		}

		public bool isPowerOfTwo { get; set; }
	}
}

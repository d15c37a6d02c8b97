// Stands in for the Unity engine: textures and render textures. Pixels are kept in memory; nothing is drawn,
// so a read from a render texture reads blank pixels.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGB24 = 3,
        RGBA32 = 4,
        RGBAHalf = 17
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
        ARGBHalf = 2
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }

        /// <summary>No GPU: a handle made from the object's hash.</summary>
        public IntPtr GetNativeTexturePtr() { return new IntPtr(GetHashCode()); }
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        /// <summary>For a placeholder asset (Resources.Load with no file): a blank 2x2.</summary>
        private Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// Unlike Unity, the format and mipChain are ignored: pixels are always kept as Color
        /// values with no mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
        /// <summary>
        /// Unity uploads the pixels to the GPU here and, when makeNoLongerReadable is true, drops
        /// its readable copy; this stub keeps the pixels only in memory, so both overloads do
        /// nothing.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Reads RenderTexture.active into this texture; nothing is rendered, so the area reads clear.</summary>
        public void
        ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.clear);
        }

        /// <summary>An 8-bit RGBA PNG of the pixels (bottom row last, as textures count rows from the bottom).</summary>
        public byte[]
        EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[m_Width * 4 + 1];
                for (int y = m_Height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < m_Width; x++)
                    {
                        Color c = m_Pixels[y * m_Width + x];
                        row[x * 4 + 1] = ToByte(c.r);
                        row[x * 4 + 2] = ToByte(c.g);
                        row[x * 4 + 3] = ToByte(c.b);
                        row[x * 4 + 4] = ToByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, m_Width);
            WriteInt(header, 4, m_Height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Reads a PNG as EncodeToPNG writes it (8-bit RGBA, unfiltered rows); other data leaves the texture as it is.</summary>
        public bool
        LoadImage(byte[] data)
        {
            if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G' || data[24] != 8 || data[25] != 6)
            {
                return false;
            }
            int w = ReadInt(data, 16), h = ReadInt(data, 20);
            MemoryStream idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int length = ReadInt(data, p);
                if (data[p + 4] == 'I' && data[p + 5] == 'D' && data[p + 6] == 'A' && data[p + 7] == 'T')
                {
                    idat.Write(data, p + 8, length);
                }
                p += length + 12;
            }
            idat.Position = 0;
            MemoryStream rows = new MemoryStream();
            try
            {
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    z.CopyTo(rows);
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
            byte[] b = rows.ToArray();
            if (b.Length != h * (w * 4 + 1))
            {
                return false;
            }
            Color[] pixels = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int o = row * (w * 4 + 1);
                if (b[o] != 0)
                {
                    return false;
                }
                for (int x = 0; x < w; x++)
                {
                    int i = o + 1 + x * 4;
                    pixels[(h - 1 - row) * w + x] = new Color(b[i] / 255f, b[i + 1] / 255f, b[i + 2] / 255f, b[i + 3] / 255f);
                }
            }
            m_Width = w;
            m_Height = h;
            m_Pixels = pixels;
            return true;
        }

        private static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
        private static int ReadInt(byte[] b, int o) { return b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]; }

        private static void
        WriteInt(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        private static void
        WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            s.Write(chunk, 0, chunk.Length);
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>For a placeholder asset (Resources.Load with no file).</summary>
        private RenderTexture() : this(256, 256, 24) { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        /// <summary>
        /// Unlike Unity, the depth and format are ignored, and no pixels are kept.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>
        /// Unity also makes the texture set here the render target that ReadPixels copies from;
        /// this stub only holds the value.
        /// </summary>
        public static RenderTexture active { get; set; }
    }
}

// Stands in for the Unity engine: textures. Texture2D keeps its pixels; PNG goes through the framework's zlib.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// depth is ignored here, while Unity uses it as the bit count of the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// format and readWrite are ignored too, while Unity creates the texture in that format and
        /// colour space.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth)
        {
        }
    }

    /// <summary>Pixels run row by row from the bottom row up; coordinates out of range wrap round.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false)
        {
        }

        /// <summary>
        /// format, mipChain and linear are ignored here, so every texture holds float colours with
        /// no mip levels; Unity allocates the given format and mips.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            Resize(width, height);
        }

        int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
            {
                throw new ArgumentException("SetPixels: the array size does not match the texture");
            }
            colors.CopyTo(pixels, 0);
        }

        /// <summary>
        /// Both Apply overloads do nothing here because the pixels live only in memory; Unity
        /// uploads the changed pixels to the GPU, and makeNoLongerReadable drops its readable copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Nothing is rendered, so the pixels stay as they are.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }

        public byte[] EncodeToPNG() => Png.Encode(width, height, pixels);

        /// <summary>
        /// Only the PNGs that Png.Decode accepts load here, while Unity's LoadImage also takes JPG
        /// data.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (!Png.Decode(data, out int w, out int h, out Color[] px))
            {
                return false;
            }
            width = w;
            height = h;
            pixels = px;
            return true;
        }
    }

    /// <summary>A plain PNG writer (RGBA, 8 bits, filter 0) and reader (8-bit grey, RGB, RGBA, not interlaced).</summary>
    static class Png
    {
        static byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        public static byte[] Encode(int w, int h, Color[] px)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[w * 4 + 1];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color c = px[y * w + x];
                        row[x * 4 + 1] = B(c.r);
                        row[x * 4 + 2] = B(c.g);
                        row[x * 4 + 3] = B(c.b);
                        row[x * 4 + 4] = B(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var head = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(head, w);
            BinaryPrimitives.WriteInt32BigEndian(head.AsSpan(4), h);
            head[8] = 8;
            head[9] = 6;
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(o, "IHDR", head);
            Chunk(o, "IDAT", raw.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        static void Chunk(Stream o, string type, byte[] data)
        {
            var b = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            uint c = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                c ^= b[i];
                for (int k = 0; k < 8; k++)
                {
                    c = (c >> 1) ^ (0xEDB88320 & (0 - (c & 1)));
                }
            }
            BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(b.Length - 4), ~c);
            o.Write(b);
        }

        public static bool Decode(byte[] d, out int w, out int h, out Color[] px)
        {
            w = h = 0;
            px = null;
            try
            {
                if (d == null || d.Length < 8 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G')
                {
                    return false;
                }
                var idat = new MemoryStream();
                int depth = 0, type = 0, interlace = 0;
                for (int p = 8; p + 8 <= d.Length;)
                {
                    int len = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(p));
                    string t = Encoding.ASCII.GetString(d, p + 4, 4);
                    if (t == "IHDR")
                    {
                        w = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(p + 8));
                        h = BinaryPrimitives.ReadInt32BigEndian(d.AsSpan(p + 12));
                        depth = d[p + 16];
                        type = d[p + 17];
                        interlace = d[p + 20];
                    }
                    else if (t == "IDAT")
                    {
                        idat.Write(d, p + 8, len);
                    }
                    p += 12 + len;
                }
                int ch = type == 6 ? 4 : type == 2 ? 3 : type == 4 ? 2 : type == 0 ? 1 : 0;
                if (depth != 8 || ch == 0 || interlace != 0)
                {
                    return false;
                }
                idat.Position = 0;
                var raw = new MemoryStream();
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    z.CopyTo(raw);
                }
                byte[] r = raw.ToArray();
                int stride = w * ch;
                var prev = new byte[stride];
                px = new Color[w * h];
                for (int y = 0; y < h; y++)
                {
                    int f = r[y * (stride + 1)];
                    var cur = new byte[stride];
                    Array.Copy(r, y * (stride + 1) + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= ch ? cur[i - ch] : 0, b = prev[i], c = i >= ch ? prev[i - ch] : 0;
                        int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                        cur[i] += (byte)(f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0);
                    }
                    for (int x = 0; x < w; x++)
                    {
                        int i = x * ch;
                        float g = cur[i] / 255f;
                        px[(h - 1 - y) * w + x] = ch >= 3
                            ? new Color(g, cur[i + 1] / 255f, cur[i + 2] / 255f, ch == 4 ? cur[i + 3] / 255f : 1)
                            : new Color(g, g, g, ch == 2 ? cur[i + 1] / 255f : 1);
                    }
                    prev = cur;
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                return false;
            }
        }
    }
}

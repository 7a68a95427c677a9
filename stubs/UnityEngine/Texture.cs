// Stand-in for the Unity engine: textures with real pixels, render textures, sprites, PNG/JPG.
using System;
using System.IO;
using Stb = StbImageSharp;
using StbWrite = StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    // Pixels are 8-bit RGBA, row 0 at the bottom as in Unity.
    public class Texture : Object
    {
        internal byte[] data = new byte[0];

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;

        internal void Resize(int w, int h)
        {
            if (w <= 0 || h <= 0) throw new ArgumentException("Texture size must be positive.");
            width = w;
            height = h;
            data = new byte[w * h * 4];
        }

        internal int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = Math.Min(Math.Max(x, 0), width - 1);
                y = Math.Min(Math.Max(y, 0), height - 1);
            }
            return (y * width + x) * 4;
        }

        internal Color Get(int x, int y)
        {
            int i = Index(x, y);
            return new Color(data[i] / 255f, data[i + 1] / 255f, data[i + 2] / 255f, data[i + 3] / 255f);
        }

        internal virtual void Put(int x, int y, Color c)
        {
            int i = Index(x, y);
            data[i] = ToByte(c.r);
            data[i + 1] = ToByte(c.g);
            data[i + 2] = ToByte(c.b);
            data[i + 3] = ToByte(c.a);
        }

        internal static byte ToByte(float f) => (byte)Math.Round(Math.Min(Math.Max(f, 0f), 1f) * 255f);

        // Bilinear sample at normalized coordinates (0..1 across the texture, pixel centres at
        // half steps), clamped at the edges.
        internal Color Sample(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            int Cx(int x) => Math.Min(Math.Max(x, 0), width - 1);
            int Cy(int y) => Math.Min(Math.Max(y, 0), height - 1);
            var bottom = Color.Lerp(Raw(Cx(x0), Cy(y0)), Raw(Cx(x0 + 1), Cy(y0)), tx);
            var top = Color.Lerp(Raw(Cx(x0), Cy(y0 + 1)), Raw(Cx(x0 + 1), Cy(y0 + 1)), tx);
            return Color.Lerp(bottom, top, ty);
        }

        private Color Raw(int x, int y)
        {
            int i = (y * width + x) * 4;
            return new Color(data[i] / 255f, data[i + 1] / 255f, data[i + 2] / 255f, data[i + 3] / 255f);
        }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D white;

        public TextureFormat format { get; internal set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and the texture has a single level, while Unity builds mipmaps when
        /// it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white != null) return white;
                white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite", hideFlags = HideFlags.HideAndDontSave };
                for (int i = 0; i < white.data.Length; i++) white.data[i] = 255;
                return white;
            }
        }

        // Formats without alpha read back opaque.
        internal override void Put(int x, int y, Color c)
        {
            if (format == TextureFormat.RGB24) c.a = 1f;
            base.Put(x, y, c);
        }

        public Color GetPixel(int x, int y) => Get(x, y);
        public void SetPixel(int x, int y, Color color) => Put(x, y, color);

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < width * height)
                throw new ArgumentException("SetPixels needs width * height colours.");
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    Put(x, y, colors[y * width + x]);
        }

        // Pixels live in memory only, so there is nothing to upload.
        public void Apply() { }

        // Copies a block of the active render texture (rect from its bottom left) to destX, destY.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            // Unity reads from the screen when no render texture is active; here that case throws.
            if (rt == null) throw new InvalidOperationException("ReadPixels needs an active RenderTexture.");
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    // Pixels outside either texture are skipped silently; Unity logs an error when
                    // the source rect reaches outside the render target.
                    if (sx < 0 || sy < 0 || sx >= rt.width || sy >= rt.height || dx >= width || dy >= height) continue;
                    Put(dx, dy, rt.Get(sx, sy));
                }
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        private RenderTexture(int w, int h) { Resize(w, h); }

        /// <summary>
        /// Unity pools temporary textures and reuses them; here each call makes a new one, and
        /// depthBuffer and format are ignored.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
            new RenderTexture(width, height) { name = "TempBuffer" };

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) DestroyImmediate(temp);
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            // rect, pivot and pixelsPerUnit are ignored, and the sprite keeps no reference to the
            // texture, unlike Unity's sprite, which exposes them.
            return new Sprite { name = texture.name };
        }
    }

    // PNG and JPG through StbImageSharp (reading) and StbImageWriteSharp (writing). Files store
    // the top row first, textures the bottom row, so rows are flipped both ways.
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null) return false;
            bool png = data.Length >= 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            bool jpg = data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpg) return false;
            Stb.ImageResult img;
            try { img = Stb.ImageResult.FromMemory(data, Stb.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Width <= 0 || img.Height <= 0) return false;
            tex.format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            tex.Resize(img.Width, img.Height);
            int row = img.Width * 4;
            for (int y = 0; y < img.Height; y++)
                Buffer.BlockCopy(img.Data, (img.Height - 1 - y) * row, tex.data, y * row, row);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            using (var ms = new MemoryStream())
            {
                new StbWrite.ImageWriter().WritePng(TopDown(tex, alpha), tex.width, tex.height,
                    alpha ? StbWrite.ColorComponents.RedGreenBlueAlpha : StbWrite.ColorComponents.RedGreenBlue, ms);
                return ms.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (var ms = new MemoryStream())
            {
                new StbWrite.ImageWriter().WriteJpg(TopDown(tex, false), tex.width, tex.height,
                    StbWrite.ColorComponents.RedGreenBlue, ms, Math.Min(Math.Max(quality, 1), 100));
                return ms.ToArray();
            }
        }

        private static byte[] TopDown(Texture2D tex, bool alpha)
        {
            int n = alpha ? 4 : 3, w = tex.width, h = tex.height;
            var outp = new byte[w * h * n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int s = (y * w + x) * 4, d = ((h - 1 - y) * w + x) * n;
                    for (int k = 0; k < n; k++) outp[d + k] = tex.data[s + k];
                }
            return outp;
        }
    }
}

// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture, Sprite, Mesh, MeshFilter and Graphics (plain; a Texture2D and a
// RenderTexture keep a real pixel array, PNGs are read and written with the BigGustave package).
using System;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }

    public partial class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[Math.Max(0, w) * Math.Max(0, h)];
        }

        public bool Reinitialize(int width, int height) { Resize(width, height); return true; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        // Out-of-range coordinates follow wrapMode (Repeat wraps, Clamp clamps).
        public Color GetPixel(int x, int y)
        {
            if (pixels.Length == 0) return default;
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = Math.Clamp(x, 0, width - 1);
                y = Math.Clamp(y, 0, height - 1);
            }
            return pixels[y * width + x];
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply() { }
        // Reads the rectangle (from the bottom left) of the active render texture into this one at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, rt.GetPixel((int)source.x + x, (int)source.y + y));
        }

        // Decodes a PNG with BigGustave into this texture, taking its size; false (texture unchanged) for data that is no PNG.
        public bool LoadImage(byte[] data)
        {
            Png png;
            try { png = Png.Open(data); } catch (Exception) { return false; }
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }

        internal void CopyPixelsFrom(Texture2D source)
        {
            if (source.width == width && source.height == height) Array.Copy(source.pixels, pixels, pixels.Length);
        }

        // A real PNG of the pixel array, written by BigGustave (PNG rows run from the top, texture rows from the bottom).
        public byte[] EncodeToPNG()
        {
            var png = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    png.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            return png.Save();
        }
    }

    public partial class RenderTexture : Texture
    {
        internal Color[] pixels;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        internal Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? pixels[y * width + x] : default;
        public static RenderTexture active { get; set; }
        public void Release() { }
    }

    public static partial class Graphics
    {
        // Scales a Texture2D onto the render texture, taking the nearest source pixel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source is not Texture2D s) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = s.GetPixel(x * s.width / dest.width, y * s.height / dest.height);
        }
        // Copies the pixels when both are Texture2Ds of the same size.
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src is Texture2D s && dst is Texture2D d) d.CopyPixelsFrom(s);
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int vertexCount => vertices.Length;
        public void RecalculateNormals() { }
    }

    public partial struct BoneWeight { }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}

// Stand-in for Unity's UnityEngine.Texture2D and TextureFormat (Unity is not on this machine): a
// plain holder of its pixels, read and written on the CPU. Pixels written to an 8-bit format are
// kept at 8-bit precision, an RGB24 texture keeps alpha at 1 and an RFloat texture only red.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        RFloat = 18,
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height);
        }

        internal readonly TextureFormat format;

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0)
                return Color.clear;
            return pixels[WrapCoordinate(x, width) + WrapCoordinate(y, height) * width];
        }

        int WrapCoordinate(int c, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
                return Math.Max(0, Math.Min(size - 1, c));
            int m = c % size;
            return m < 0 ? m + size : m;
        }

        /// <summary>The block's pixels, row by row from its bottom row.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException($"Block ({x}, {y}, {blockWidth}, {blockHeight}) lies outside the {width}x{height} texture.");
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, x + (y + j) * width, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            pixels[x + y * width] = ToFormat(color);
        }

        /// <summary>Sets every pixel, row by row from the bottom.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
                throw new ArgumentException($"SetPixels needs {pixels.Length} colours for a {width}x{height} texture, got {colors.Length}.");
            for (int i = 0; i < colors.Length; i++)
                pixels[i] = ToFormat(colors[i]);
        }

        /// <summary>Unity uploads the pixels to the GPU here; with no GPU the pixels are already in place.</summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        /// <summary>Copies a block of the active render texture to (destX, destY) of this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            if (active == null)
                return;
            int sx = (int)source.x, sy = (int)source.y;
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                int ry = sy + j, dy = destY + j;
                if (ry < 0 || ry >= active.height || dy < 0 || dy >= height)
                    continue;
                for (int i = 0; i < w; i++)
                {
                    int rx = sx + i, dx = destX + i;
                    if (rx < 0 || rx >= active.width || dx < 0 || dx >= width)
                        continue;
                    pixels[dx + dy * width] = ToFormat(active.pixels[rx + ry * active.width]);
                }
            }
        }

        internal Color ToFormat(Color c)
        {
            switch (format)
            {
                case TextureFormat.RFloat:
                    return new Color(c.r, 0f, 0f, 1f);
                case TextureFormat.RGB24:
                    return new Color(Quantize(c.r), Quantize(c.g), Quantize(c.b), 1f);
                default:
                    return new Color(Quantize(c.r), Quantize(c.g), Quantize(c.b), Quantize(c.a));
            }
        }

        static float Quantize(float f) => (float)Math.Round(Mathf.Clamp01(f) * 255f) / 255f;

        /// <summary>Replaces the size and pixels with an image (RGBA, rows from the bottom).</summary>
        internal void SetImage(int imageWidth, int imageHeight, Color[] imagePixels)
        {
            Resize(imageWidth, imageHeight);
            for (int i = 0; i < imagePixels.Length; i++)
                pixels[i] = ToFormat(imagePixels[i]);
        }
    }
}

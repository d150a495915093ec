// Stand-in for Unity's UnityEngine.Texture and its settings enums (Unity is not on this machine).
// Nothing is drawn: a texture is a plain holder of its size and its pixels, row 0 at the bottom as
// in Unity, so that copies and reads between textures give real results.
using System;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public class Texture : Object
    {
        int textureWidth;
        int textureHeight;

        /// <summary>The pixels, row by row from the bottom: index x + y * width.</summary>
        internal Color[] pixels = new Color[0];

        public int width => textureWidth;

        public int height => textureHeight;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        /// <summary>Sets the size and clears the pixels to transparent black.</summary>
        internal void Resize(int newWidth, int newHeight)
        {
            if (newWidth < 0 || newHeight < 0)
                throw new ArgumentException("A texture's size cannot be negative.");
            textureWidth = newWidth;
            textureHeight = newHeight;
            pixels = new Color[newWidth * newHeight];
        }

        /// <summary>Copies a block of pixels between two textures, clipped to both.</summary>
        internal static void CopyBlock(Texture src, int srcX, int srcY, int blockWidth, int blockHeight, Texture dst, int dstX, int dstY)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                int sy = srcY + j, dy = dstY + j;
                if (sy < 0 || sy >= src.textureHeight || dy < 0 || dy >= dst.textureHeight)
                    continue;
                for (int i = 0; i < blockWidth; i++)
                {
                    int sx = srcX + i, dx = dstX + i;
                    if (sx < 0 || sx >= src.textureWidth || dx < 0 || dx >= dst.textureWidth)
                        continue;
                    dst.pixels[dx + dy * dst.textureWidth] = src.pixels[sx + sy * src.textureWidth];
                }
            }
        }
    }
}

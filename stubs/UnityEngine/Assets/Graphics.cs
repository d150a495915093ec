// Stand-in for Unity's UnityEngine.Graphics (Unity is not on this machine): the texture copies
// that src makes, done for real on the textures' pixels.
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Copies all of src into dst; both must have the same size.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height)
                throw new ArgumentException($"CopyTexture needs textures of one size, got {src.width}x{src.height} and {dst.width}x{dst.height}.");
            Texture.CopyBlock(src, 0, 0, src.width, src.height, dst, 0, 0);
        }

        /// <summary>Copies one element and mip level whole; textures here have one of each.</summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) => CopyTexture(src, dst);

        /// <summary>Copies the block (srcX, srcY, srcWidth, srcHeight) of src to (dstX, dstY) of dst.</summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > src.width || srcY + srcHeight > src.height
                || dstX < 0 || dstY < 0 || dstX + srcWidth > dst.width || dstY + srcHeight > dst.height)
                throw new ArgumentException("CopyTexture's region lies outside a texture.");
            Texture.CopyBlock(src, srcX, srcY, srcWidth, srcHeight, dst, dstX, dstY);
        }

        /// <summary>Draws source stretched over the whole of dest (nearest pixel).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null || source.width == 0 || source.height == 0)
                return;
            for (int y = 0; y < dest.height; y++)
            {
                int sy = y * source.height / dest.height;
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width;
                    dest.pixels[x + y * dest.width] = source.pixels[sx + sy * source.width];
                }
            }
        }
    }
}

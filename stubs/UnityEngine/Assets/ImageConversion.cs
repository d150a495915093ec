// Stand-in for Unity's UnityEngine.ImageConversion (Unity is not on this machine): PNG and JPG
// encoding and decoding of a Texture2D's pixels, handed on to the StbImageWriteSharp and
// StbImageSharp packages.
using System.IO;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool hasAlpha = tex.format != TextureFormat.RGB24;
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(ToBytes(tex, hasAlpha), tex.width, tex.height,
                    hasAlpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }

        /// <summary>JPG at Unity's default quality of 75; JPG has no alpha.</summary>
        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(ToBytes(tex, false), tex.width, tex.height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 75);
                return stream.ToArray();
            }
        }

        /// <summary>Reads a PNG or JPG into the texture, which takes the image's size. False when the data is no image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            int w = image.Width, h = image.Height;
            var colors = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                // Image rows run from the top; texture rows from the bottom.
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int i = row + x * 4;
                    colors[x + y * w] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            tex.SetImage(w, h, colors);
            return true;
        }

        /// <summary>The pixels as bytes with image rows from the top.</summary>
        static byte[] ToBytes(Texture2D tex, bool withAlpha)
        {
            int w = tex.width, h = tex.height, n = withAlpha ? 4 : 3;
            byte[] bytes = new byte[w * h * n];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * n;
                for (int x = 0; x < w; x++)
                {
                    Color c = tex.pixels[x + y * w];
                    int i = row + x * n;
                    bytes[i] = ToByte(c.r);
                    bytes[i + 1] = ToByte(c.g);
                    bytes[i + 2] = ToByte(c.b);
                    if (withAlpha)
                        bytes[i + 3] = ToByte(c.a);
                }
            }
            return bytes;
        }

        static byte ToByte(float f) => (byte)System.Math.Round(Mathf.Clamp01(f) * 255f);
    }
}

// Stand-in for Unity's UnityEngine.RenderTexture and its format enums (Unity is not on this
// machine): a texture that compute kernels, blits and cameras would write; here a plain holder of
// its pixels, which Graphics.CopyTexture/Blit and Texture2D.ReadPixels copy for real.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
        RFloat = 14,
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
    }

    public class RenderTexture : Texture
    {
        bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            Resize(width, height);
        }

        public RenderTexture(int width, int height, Experimental.Rendering.GraphicsFormat colorFormat, Experimental.Rendering.GraphicsFormat depthStencilFormat)
        {
            Resize(width, height);
        }

        /// <summary>The render texture that ReadPixels reads from; null stands for the screen.</summary>
        public static RenderTexture active { get; set; }

        public bool enableRandomWrite { get; set; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public bool IsCreated() => created;

        /// <summary>Frees the pixels; the texture is created again, cleared, on its next use.</summary>
        public void Release()
        {
            created = false;
            Resize(width, height);
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R8G8B8A8_UNorm = 4,
        D32_SFloat_S8_UInt = 94,
    }
}

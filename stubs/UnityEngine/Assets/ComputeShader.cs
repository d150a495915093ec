// Stand-in for Unity's UnityEngine.ComputeShader (Unity is not on this machine). A compute shader
// is a GPU program (HLSL), and there is no GPU here: the shader is a plain holder of what is bound
// to each of its kernels; Dispatch runs no program, so the bound buffers and textures keep the
// contents they were given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ComputeShader : Object
    {
        readonly Dictionary<(int, string), Texture> textures = new Dictionary<(int, string), Texture>();
        readonly Dictionary<(int, string), ComputeBuffer> buffers = new Dictionary<(int, string), ComputeBuffer>();
        readonly Dictionary<string, ComputeBuffer> constantBuffers = new Dictionary<string, ComputeBuffer>();

        internal ComputeShader() { }

        public void SetTexture(int kernelIndex, string name, Texture texture) => textures[(kernelIndex, name)] = texture;

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => buffers[(kernelIndex, name)] = buffer;

        public void SetConstantBuffer(string name, ComputeBuffer buffer, int offset, int size) => constantBuffers[name] = buffer;

        /// <summary>Would run the kernel on the GPU over the thread groups; the HLSL program does not run here.</summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            if (threadGroupsX < 0 || threadGroupsY < 0 || threadGroupsZ < 0)
                throw new System.ArgumentException("Thread group counts cannot be negative.");
        }
    }
}

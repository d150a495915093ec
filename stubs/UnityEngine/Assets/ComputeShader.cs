// Stand-in for Unity's UnityEngine.ComputeShader (Unity is not on this machine). A compute shader
// is a GPU program (HLSL), and there is no GPU here: the shader holds what is bound to each of its
// kernels, and Dispatch runs the shader's program, if it has one, over them. A shader's program is
// the data asset named as the shader under Resources/ComputeShaders (its "m_Script" a class of the
// game's that derives from ComputeShaderProgram, the shader's kernels in C#); a shader with no
// program (the game's sprite composition shaders) runs nothing, so the bound buffers and textures
// keep the contents they were given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ComputeShader : Object
    {
        readonly Dictionary<(int, string), Texture> textures = new Dictionary<(int, string), Texture>();
        readonly Dictionary<(int, string), ComputeBuffer> buffers = new Dictionary<(int, string), ComputeBuffer>();
        readonly Dictionary<string, ComputeBuffer> constantBuffers = new Dictionary<string, ComputeBuffer>();
        ComputeShaderProgram program;
        bool programLoaded;

        internal ComputeShader() { }

        public void SetTexture(int kernelIndex, string name, Texture texture) => textures[(kernelIndex, name)] = texture;

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => buffers[(kernelIndex, name)] = buffer;

        public void SetConstantBuffer(string name, ComputeBuffer buffer, int offset, int size) => constantBuffers[name] = buffer;

        /// <summary>Runs the kernel of the shader's program over the thread groups (nothing when the shader has no program).</summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
            if (threadGroupsX < 0 || threadGroupsY < 0 || threadGroupsZ < 0)
                throw new System.ArgumentException("Thread group counts cannot be negative.");
            if (!programLoaded)
            {
                program = string.IsNullOrEmpty(name) ? null : Resources.Load<ComputeShaderProgram>("ComputeShaders/" + name);
                programLoaded = true;
            }
            program?.Dispatch(this, kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ);
        }

        /// <summary>The buffer bound to the kernel under that name, as the kernel reads it.</summary>
        public ComputeBuffer GetBuffer(int kernelIndex, string name) => buffers[(kernelIndex, name)];

        /// <summary>The constant buffer of that name: the shader's own, else the global one (Shader.SetGlobalConstantBuffer).</summary>
        public ComputeBuffer GetConstantBuffer(string name)
            => constantBuffers.TryGetValue(name, out ComputeBuffer buffer) ? buffer : Shader.GetGlobalConstantBuffer(Shader.PropertyToID(name));
    }

    /// <summary>The program of a compute shader: its kernels, which read and write what is bound to
    /// the shader by name (see ComputeShader).</summary>
    public abstract class ComputeShaderProgram : ScriptableObject
    {
        /// <summary>Runs the kernel over the thread groups.</summary>
        public abstract void Dispatch(ComputeShader shader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ);
    }
}

// Stand-in for Unity's UnityEngine.Shader (Unity is not on this machine): property names get
// stable ids, and the global values that src sets are kept (a compute shader's program reads the
// global constant buffers).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();
        static readonly Dictionary<int, ComputeBuffer> globalConstantBuffers = new Dictionary<int, ComputeBuffer>();

        /// <summary>The same name always gives the same id, and different names different ids.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds.Add(name, id);
                }
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) => globalFloats[nameID] = value;

        public static void SetGlobalConstantBuffer(int nameID, ComputeBuffer value, int offset, int size) => globalConstantBuffers[nameID] = value;

        /// <summary>The global constant buffer a compute shader's program reads (see ComputeShader).</summary>
        internal static ComputeBuffer GetGlobalConstantBuffer(int nameID) => globalConstantBuffers.TryGetValue(nameID, out ComputeBuffer value) ? value : null;
    }
}

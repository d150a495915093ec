// Stand-in for Unity's Unity.Mathematics vector types that src uses (Unity is not on this
// machine): int2 and float3.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2
    {
        public int x;
        public int y;

        public int2(int x, int y) { this.x = x; this.y = y; }

        public override string ToString() => $"int2({x}, {y})";
    }

    /// <summary>Three floats laid out as in HLSL (12 bytes), as src's GPU data structs need.</summary>
    [Serializable]
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }
}

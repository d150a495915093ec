// Stand-in for Unity's UnityEngine.Bounds (Unity is not on this machine): an axis-aligned box
// given by its centre and size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public override string ToString() => $"Center: {center}, Size: {size}";
    }
}

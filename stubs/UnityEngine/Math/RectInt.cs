// Stand-in for Unity's UnityEngine.RectInt (Unity is not on this machine).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct RectInt
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public RectInt(int xMin, int yMin, int width, int height) { x = xMin; y = yMin; this.width = width; this.height = height; }

        public override string ToString() => $"(x:{x}, y:{y}, width:{width}, height:{height})";
    }
}

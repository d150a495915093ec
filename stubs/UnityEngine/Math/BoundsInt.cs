// Stand-in for Unity's UnityEngine.BoundsInt (Unity is not on this machine): a box of whole cells
// from position (included) to position + size (left out).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct BoundsInt
    {
        public Vector3Int position;
        public Vector3Int size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            position = new Vector3Int(xMin, yMin, zMin);
            size = new Vector3Int(sizeX, sizeY, sizeZ);
        }

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            this.position = position;
            this.size = size;
        }

        public int x { get => position.x; set => position.x = value; }
        public int y { get => position.y; set => position.y = value; }
        public int z { get => position.z; set => position.z = value; }

        /// <summary>
        /// Unlike Unity, where min and xMin to zMin take the smaller of position and position +
        /// size and can be set, these always give position and cannot be set. A box with a negative
        /// size therefore has max below min, and Contains and allPositionsWithin find no cell in
        /// it.
        /// </summary>
        public Vector3Int min => position;
        public Vector3Int max => position + size;
        public int xMin => position.x;
        public int yMin => position.y;
        public int zMin => position.z;
        public int xMax => position.x + size.x;
        public int yMax => position.y + size.y;
        public int zMax => position.z + size.z;

        /// <summary>True when the cell lies in [min, max) on every axis.</summary>
        public bool Contains(Vector3Int p)
            => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax && p.z >= zMin && p.z < zMax;

        /// <summary>Every cell of the box, x fastest, then y, then z.</summary>
        public PositionEnumerator allPositionsWithin => new PositionEnumerator(min, max);

        public struct PositionEnumerator : IEnumerator<Vector3Int>
        {
            readonly Vector3Int min;
            readonly Vector3Int max;
            Vector3Int current;
            bool started;

            public PositionEnumerator(Vector3Int min, Vector3Int max)
            {
                this.min = min;
                this.max = max;
                current = min;
                started = false;
            }

            public PositionEnumerator GetEnumerator() => this;

            public Vector3Int Current => current;

            object IEnumerator.Current => current;

            public bool MoveNext()
            {
                if (min.x >= max.x || min.y >= max.y || min.z >= max.z)
                    return false;
                if (!started)
                {
                    started = true;
                    current = min;
                    return true;
                }
                current.x++;
                if (current.x < max.x)
                    return true;
                current.x = min.x;
                current.y++;
                if (current.y < max.y)
                    return true;
                current.y = min.y;
                current.z++;
                return current.z < max.z;
            }

            public void Reset()
            {
                started = false;
                current = min;
            }

            public void Dispose() { }
        }

        public override string ToString() => $"Position: {position}, Size: {size}";
    }
}

// Stand-in for Unity's UnityEngine.GridLayout (Unity is not on this machine): converts between
// cells and positions on a rectangular grid of cellSize plus cellGap, in the space of its Transform.
using System;

namespace UnityEngine
{
    public abstract class GridLayout : Behaviour
    {
        public Vector3 cellSize => LayoutCellSize;

        public Vector3 cellGap => LayoutCellGap;

        internal abstract Vector3 LayoutCellSize { get; }

        internal abstract Vector3 LayoutCellGap { get; }

        public Vector3 CellToWorld(Vector3Int cellPosition) => LocalToWorld(CellToLocalInterpolated(cellPosition.x, cellPosition.y, cellPosition.z));

        public Vector3Int WorldToCell(Vector3 worldPosition) => LocalToCell(WorldToLocal(worldPosition));

        public Vector3 GetCellCenterLocal(Vector3Int position) => CellToLocalInterpolated(position.x + 0.5f, position.y + 0.5f, position.z + 0.5f);

        Vector3 LocalToWorld(Vector3 localPosition) => transform.TransformPoint(localPosition);

        Vector3 WorldToLocal(Vector3 worldPosition) => transform.InverseTransformPoint(worldPosition);

        Vector3 CellToLocalInterpolated(float x, float y, float z)
        {
            Vector3 step = CellStep();
            return new Vector3(x * step.x, y * step.y, z * step.z);
        }

        Vector3Int LocalToCell(Vector3 localPosition)
        {
            Vector3 step = CellStep();
            return new Vector3Int(FloorDivide(localPosition.x, step.x), FloorDivide(localPosition.y, step.y), FloorDivide(localPosition.z, step.z));
        }

        Vector3 CellStep() => LayoutCellSize + LayoutCellGap;

        /// <summary>An axis without extent (a flat grid has cellSize.z 0) counts whole units.</summary>
        static int FloorDivide(float value, float step) => (int)Math.Floor(step == 0f ? value : value / step);
    }
}

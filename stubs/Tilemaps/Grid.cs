// Stand-in for Unity's UnityEngine.Grid (Unity is not on this machine): the layout that the
// tilemaps below it and the game's own cell maths share.
namespace UnityEngine
{
    public class Grid : GridLayout
    {
        public new Vector3 cellSize { get; set; } = new Vector3(1f, 1f, 0f);

        public new Vector3 cellGap { get; set; } = Vector3.zero;

        internal override Vector3 LayoutCellSize => cellSize;

        internal override Vector3 LayoutCellGap => cellGap;
    }
}

// Stand-in for Unity's UnityEngine.Tilemaps.TileData (Unity is not on this machine): what a tile
// reports for one cell when the tilemap refreshes it.
namespace UnityEngine.Tilemaps
{
    public struct TileData
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public GameObject gameObject { get; set; }
        public TileFlags flags { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}

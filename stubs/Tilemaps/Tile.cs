// Stand-in for Unity's UnityEngine.Tilemaps.Tile (Unity is not on this machine): a tile drawing one
// sprite with a colour.
namespace UnityEngine.Tilemaps
{
    public class Tile : TileBase
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public GameObject gameObject { get; set; }

        public TileFlags flags { get; set; } = TileFlags.LockColor;

        public Matrix4x4 transform { get; set; } = Matrix4x4.identity;

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.sprite = sprite;
            tileData.color = color;
            tileData.gameObject = gameObject;
            tileData.flags = flags;
            tileData.transform = transform;
        }
    }
}

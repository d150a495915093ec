// Stand-in for Unity's UnityEngine.Tilemaps.TileBase (Unity is not on this machine): the asset a
// tilemap cell holds. A tilemap calls RefreshTile when the tile is placed or removed and
// GetTileData for every cell it refreshes.
namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
        /// <summary>Fills in how the cell at position looks; the base tile leaves the defaults.</summary>
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
        }

        /// <summary>Asks the tilemap to refresh the cells this tile depends on: by default its own.</summary>
        public virtual void RefreshTile(Vector3Int position, ITilemap tilemap)
        {
            tilemap.RefreshTile(position);
        }
    }
}

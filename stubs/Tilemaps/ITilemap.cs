// Stand-in for Unity's UnityEngine.Tilemaps.ITilemap (Unity is not on this machine): the view of a
// tilemap handed to its tiles, so a tile can read its neighbours and ask for cells to be refreshed.
namespace UnityEngine.Tilemaps
{
    public class ITilemap
    {
        readonly Tilemap owner;

        internal ITilemap(Tilemap owner)
        {
            this.owner = owner;
        }

        public TileBase GetTile(Vector3Int position) => owner.GetTile(position);

        public T GetTile<T>(Vector3Int position) where T : TileBase => owner.GetTile(position) as T;

        /// <summary>Marks the cell so the tilemap asks its tile for new TileData.</summary>
        public void RefreshTile(Vector3Int position) => owner.MarkForRefresh(position);
    }
}

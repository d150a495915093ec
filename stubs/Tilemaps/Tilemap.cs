// Stand-in for Unity's UnityEngine.Tilemaps.Tilemap (Unity is not on this machine): keeps a tile
// per cell. Placing or removing a tile calls the tile's RefreshTile, which marks the cells to
// refresh; each marked cell that holds a tile then gets its TileData from the tile's GetTileData,
// as the engine does. Cell positions convert through the Grid on a parent.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class Tilemap : GridLayout
    {
        class Cell
        {
            public TileBase tile;
            public bool hasTileData;
            public TileData tileData;
            public Color color;
        }

        readonly Dictionary<Vector3Int, Cell> cells = new Dictionary<Vector3Int, Cell>();
        readonly HashSet<Vector3Int> markedForRefresh = new HashSet<Vector3Int>();
        ITilemap tilemapView;

        /// <summary>Tint of the whole tilemap.</summary>
        public Color color { get; set; } = Color.white;

        public Grid layoutGrid
        {
            get
            {
                Grid[] grids = GetComponentsInParent<Grid>(true);
                return grids.Length > 0 ? grids[0] : null;
            }
        }

        internal override Vector3 LayoutCellSize => layoutGrid != null ? layoutGrid.cellSize : new Vector3(1f, 1f, 0f);

        internal override Vector3 LayoutCellGap => layoutGrid != null ? layoutGrid.cellGap : Vector3.zero;

        ITilemap View => tilemapView ??= new ITilemap(this);

        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out Cell cell) ? cell.tile : null;

        public bool HasTile(Vector3Int position) => cells.ContainsKey(position);

        public void SetTile(Vector3Int position, TileBase tile)
        {
            PlaceTile(position, tile);
            RefreshMarkedCells();
        }

        /// <summary>
        /// Fills the block cell by cell, x fastest, then y, then z, as the flat array is laid out;
        /// the touched cells are refreshed once all tiles are in.
        /// </summary>
        public void SetTilesBlock(BoundsInt position, TileBase[] tileArray)
        {
            Vector3Int origin = position.position;
            Vector3Int size = position.size;
            int index = 0;
            for (int z = 0; z < size.z; z++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    for (int x = 0; x < size.x; x++)
                    {
                        PlaceTile(new Vector3Int(origin.x + x, origin.y + y, origin.z + z), tileArray[index]);
                        index++;
                    }
                }
            }
            RefreshMarkedCells();
        }

        /// <summary>Removes every tile without asking the tiles to refresh anything.</summary>
        public void ClearAllTiles()
        {
            cells.Clear();
            markedForRefresh.Clear();
        }

        /// <summary>Lets the tile at position refresh the cells it depends on.</summary>
        public void RefreshTile(Vector3Int position)
        {
            if (cells.TryGetValue(position, out Cell cell))
            {
                cell.tile.RefreshTile(position, View);
                RefreshMarkedCells();
            }
        }

        /// <summary>Tints one cell, unless its tile locks its colour (TileFlags.LockColor).</summary>
        public void SetColor(Vector3Int position, Color color)
        {
            if (cells.TryGetValue(position, out Cell cell) && (cell.tileData.flags & TileFlags.LockColor) == 0)
            {
                cell.color = color;
            }
        }

        public Color GetColor(Vector3Int position) => cells.TryGetValue(position, out Cell cell) ? cell.color : Color.white;

        internal void MarkForRefresh(Vector3Int position)
        {
            markedForRefresh.Add(position);
        }

        /// <summary>
        /// Puts tile into the cell (null empties it) and lets the tile that left and the tile that
        /// came mark the cells around them. Placing the tile a cell already holds changes nothing.
        /// </summary>
        void PlaceTile(Vector3Int position, TileBase tile)
        {
            cells.TryGetValue(position, out Cell cell);
            TileBase previous = cell?.tile;
            if (ReferenceEquals(previous, tile))
            {
                return;
            }

            if (tile == null)
            {
                cells.Remove(position);
            }
            else
            {
                cells[position] = new Cell { tile = tile };
            }

            if (previous != null)
            {
                previous.RefreshTile(position, View);
            }
            if (tile != null)
            {
                tile.RefreshTile(position, View);
            }
        }

        /// <summary>
        /// Asks the tile of every marked cell for its TileData. A new tile takes its colour from the
        /// data; afterwards the data's colour wins only where the tile locks it.
        /// </summary>
        void RefreshMarkedCells()
        {
            while (markedForRefresh.Count > 0)
            {
                Vector3Int[] positions = new Vector3Int[markedForRefresh.Count];
                markedForRefresh.CopyTo(positions);
                markedForRefresh.Clear();
                foreach (Vector3Int position in positions)
                {
                    if (!cells.TryGetValue(position, out Cell cell))
                    {
                        continue;
                    }

                    TileData tileData = new TileData
                    {
                        color = Color.white,
                        flags = TileFlags.None,
                        transform = Matrix4x4.identity
                    };
                    cell.tile.GetTileData(position, View, ref tileData);
                    if (!cell.hasTileData || (tileData.flags & TileFlags.LockColor) != 0)
                    {
                        cell.color = tileData.color;
                    }
                    cell.tileData = tileData;
                    cell.hasTileData = true;
                }
            }
        }
    }
}

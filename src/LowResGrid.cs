/*
 * Builds a coarse grid over the world map in which each cell counts how many of the scale-by-scale
 * map tiles under it meet a condition: the tile matches a terrain mask, or it holds a structure or
 * wall that is not animalNeutral. After the first scan, listeners on the world manager's terrain,
 * construction and removal events keep the counts current by adding or subtracting one per changed
 * tile. A Targets grid skips the scan and starts at zero, so its counts change only through direct
 * AddToCell and RemoveFromCell calls. GetValue turns a count into the share of the cell that
 * matches.
 */
using UnityEngine;

public class LowResGrid
{
    public int[,] grid;
    public TerrainTypeName terrainMask;
    LowResGridType gridType;
    bool drawDebug = false;
    public int scale { get; protected set; }

    /// <summary>
    /// scale and terrainMask must be set before CreateLowResolutionMapMap runs, because the scan
    /// reads both when it sizes the grid and tests each tile.
    /// </summary>
    public void GenerateTerarinMaskGrid(TerrainTypeName terrainMask, int scale)
    {
        this.scale = scale;
        gridType = LowResGridType.Terrain;

        this.terrainMask = terrainMask;

        var mapData = WorldManager.instance.mapData;

        CreateLowResolutionMapMap();

        WorldManager.instance.terrainChangedEvent.AddListener(OnTerrainChanged);
    }

    public void GenerateGrid(LowResGridType lowResGridType, int scale)
    {
        this.scale = scale;
        this.gridType = lowResGridType;

        var mapData = WorldManager.instance.mapData;

        CreateLowResolutionMapMap();

        // Only Structures grids subscribe to construction and removal events here; terrain
        // listening is added only by GenerateTerarinMaskGrid, and a Targets grid subscribes to
        // neither.
        if (gridType == LowResGridType.Structures)
        {
            WorldManager.instance.targetConstructedEvent.AddListener(OnStructureAdded);
            WorldManager.instance.targetHasBeenRemoved.AddListener(OnStructureRemoved);
        }
    }

    /// <summary>
    /// Uses the same animalNeutral filter as the first scan, so removals undo exactly what was
    /// counted; a target that is neither a Structure nor a Wall is ignored.
    /// </summary>
    void OnStructureRemoved(IAITargetable target)
    {
        if (target is Structure structure)
        {
            if (!structure.GetStructureAsset().animalNeutral)
            {
                RemoveFromGrid(target.GetPosInGrid());
            }
        }
        else if (target is Wall wall)
        {
            if (!wall.GetWallAsset().animalNeutral)
            {
                RemoveFromGrid(target.GetPosInGrid());
            }
        }
    }

    void OnStructureAdded(IAITargetable target)
    {
        if (target is Structure structure)
        {
            if (!structure.GetStructureAsset().animalNeutral)
            {
                AddToGrid(target.GetPosInGrid());
            }
        }
        else if (target is Wall wall)
        {
            if (!wall.GetWallAsset().animalNeutral)
            {
                AddToGrid(target.GetPosInGrid());
            }
        }
    }

    /// <summary>
    /// When a tile changes between two types that both match the mask, the removal and the addition
    /// cancel and the count stays the same.
    /// </summary>
    public void OnTerrainChanged(Vector3Int pos, TerrainTypeName oldTerrain, TerrainTypeName newTerrain)
    {
        if((terrainMask & oldTerrain) != 0)
        {
            RemoveFromGrid(pos);
        }

        if((terrainMask & newTerrain) != 0)
        {
            AddToGrid(pos);
        }
    }

    public void AddToGrid(Vector3Int worldPosition)
    {
        // Integer division on each component maps a tile to its cell, e.g. tile (70, 33) with
        // scale 32 lands in cell (2, 1); z is not used to index the grid.
        Vector3Int cellPosition = worldPosition / scale;
        AddToCell(cellPosition);
    }


    public void RemoveFromGrid(Vector3Int worldPosition)
    {
        Vector3Int cellPosition = worldPosition / scale;
        RemoveFromCell(cellPosition);
    }

    public void AddToCell(Vector3Int cellPosition)
    {
        grid[cellPosition.x, cellPosition.y] += 1;
    }

    public void RemoveFromCell(Vector3Int cellPosition)
    {
        grid[cellPosition.x, cellPosition.y] -= 1;
    }

    void SumInfluence(int downscale, int fromX, int fromY)
    {
        int rowInfluence = 0;

        for (int x = 0; x < downscale; x++)
        {
            for (int y = 0; y < downscale; y++)
            {
                if (fromX * downscale + x >= WorldManager.instance.mapData.GetLength(0) ||
                    fromY * downscale + y >= WorldManager.instance.mapData.GetLength(1))
                {
                    continue;
                }

                switch (gridType)
                {
                    case LowResGridType.Terrain:
                        // Edge cells of a map whose size is not a multiple of scale skip tiles past
                        // the map above, since the grid size is rounded up.
                        if ((WorldManager.instance.mapData[fromX * downscale + x, fromY * downscale + y].terrainType & terrainMask) != 0)
                        {
                            rowInfluence += 1;
                        }
                        break;
                    case LowResGridType.Structures:
                        var structure = WorldManager.instance.mapData[fromX * downscale + x, fromY * downscale + y].structure;
                        var wall = WorldManager.instance.mapData[fromX * downscale + x, fromY * downscale + y].wall;

                        // && binds tighter than ||, so a tile counts once if its structure or its
                        // wall is not animalNeutral, even when both qualify.
                        if ((structure != null && !structure.GetStructureAsset().animalNeutral) ||
                            wall != null && !wall.GetWallAsset().animalNeutral)
                        {
                            rowInfluence += 1;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        grid[fromX, fromY] += rowInfluence;
    }

    protected virtual void CreateLowResolutionMapMap()
    {
        var mapData = WorldManager.instance.mapData;

        // Sizes are rounded up so the last row and column cover the leftover tiles, e.g. a
        // 100-tile side with scale 32 gives 4 cells.
        int rows = Mathf.CeilToInt((float)mapData.GetLength(0) / scale);
        int columns = Mathf.CeilToInt((float)mapData.GetLength(1) / scale);

        grid = new int[rows, columns];
        
        if(gridType == LowResGridType.Targets)
        {
            return;
        }

        for (int x = 0; x < rows; x++)
        {
            for (int y = 0; y < columns; y++)
            {
                SumInfluence(scale, x, y);                
            }
        }
    }


    public float GetValue(Vector2Int cellID)
    {
        // Divides the count by the scale*scale tiles in a full cell, e.g. 6 matches with scale 4
        // gives 6/16 = 0.375; cells on a clipped edge hold fewer tiles, so their value stays below
        // 1.
        return (float)grid[cellID.x, cellID.y] / (scale * scale);
    }

    public int GetScale()
    {
        return scale;
    }

    public enum LowResGridType
    {
        Terrain,
        Structures,
        Targets
    }
}

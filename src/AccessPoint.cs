using UnityEngine;

/// <summary>
/// A container class for an access point installed by the player
/// </summary>
public class AccessPoint : IGridObject
{
    public Vector3Int PosInGrid;
    public Vector3 WorldPos;
    public int x, y;
    private bool isReserved = false;

    /// <summary>
    /// Initiates the access point based on a grid position
    /// </summary>
    /// <param name="posInGrid">The position in grid</param>
    public AccessPoint(Vector3Int posInGrid)
    {
        this.PosInGrid = posInGrid;
        // Needs the world grid to exist at construction time.
        this.WorldPos = WorldManager.instance.worldGrid.GetCellCenterLocal(posInGrid);
        x = posInGrid.x;
        y = posInGrid.y;
    }

    /// <summary>
    /// Returns if the access point is reserved for usage
    /// </summary>
    public bool IsReserved()
    {
        return isReserved;
    }

    /// <summary>
    /// Checks if the spot of the access point is walkable
    /// </summary>
    public bool IsWalkable()
    {
        return WorldManager.instance.mapData[x, y].IsNPCWalkable();
    }


    /// <summary>
    /// Trys to set the access point to reserved
    /// </summary>
    /// <returns>True if access was granted. Returns false if it is already reserved</returns>
    public bool Reserve()
    {
        if (IsReserved())
        {
            return false;
        }

        isReserved = true;
        return true;
    }

    /// <summary>
    /// Frees up the access point for usage
    /// </summary>
    public void Free()
    {
        isReserved = false;
    }

    public Vector3Int GetPosInGrid()
    {
        return PosInGrid;
    }
}

/*
 * Extends the coarse count grid with a list of T objects for each cell, so callers can read a
 * cell's count and also fetch the objects in it; the two-argument AddToCell and RemoveFromCell
 * update the list and the count together.
 */
using System.Collections.Generic;
using UnityEngine;

public class LowResGridWithTargets<T> : LowResGrid where T : new()
{

    public List<T>[,] targetGrid;

    /// <summary>
    /// A list is created for every cell before the base call builds the count grid, so both arrays
    /// have the same rows and columns.
    /// </summary>
    protected override void CreateLowResolutionMapMap()
    {
        var mapData = WorldManager.instance.mapData;

        int rows = Mathf.CeilToInt((float) mapData.GetLength(0) / scale);
        int columns = Mathf.CeilToInt((float)mapData.GetLength(1) / scale);

        targetGrid = new List<T>[rows, columns];

        for (int x = 0; x < rows; x++)
        {
            for (int y = 0; y < columns; y++)
            {
                targetGrid[x, y] = new List<T>();
            }
        }

        base.CreateLowResolutionMapMap();

    }

    public void AddToCell(T target, Vector3Int cellPosition)
    {
        targetGrid[cellPosition.x, cellPosition.y].Add(target);
        AddToCell(cellPosition);
    }

    public void RemoveFromCell(T target, Vector3Int cellPosition)
    {
        targetGrid[cellPosition.x, cellPosition.y].Remove(target);
        RemoveFromCell(cellPosition);
    }

    /// <summary>
    /// Returns the stored list itself, so editing it directly does not change the cell's count in
    /// grid.
    /// </summary>
    public List<T> GetTargets(Vector3Int cellPosition)
    {
        return targetGrid[cellPosition.x, cellPosition.y];
    }
}

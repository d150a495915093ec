/*
 * Grid helpers: a WeakReference accessor that returns null when there is no target, and a walk
 * over the grid cells in a square ring around a position.
 */
using UnityEngine;

internal static class WeakReferenceExtension
{
    public static T GetReferenceValue<T>(this System.WeakReference<T> reference) where T : class
    {
        // Null is returned both for a null reference and for one whose target is gone.
        if (reference != null && reference.TryGetTarget(out T target))
        {
            return target;
        }
        return null;
    }
}

public static class GridUtils
{
    public delegate void ProcessCell(Vector2Int position);

    public static void GetAllCellsWithinDistance(Vector3Int herdPosition, Vector2Int minMaxDistanceForRelocation,
        int resolution, int maxValX, int maxValY, ProcessCell processCell)
    {
        // Positions become cell indices by integer division by resolution. The outer square uses
        // minMaxDistanceForRelocation.y and the inner one uses .x, and every bound is clamped to
        // the grid.
        int minIterX = Mathf.Clamp((herdPosition.x - minMaxDistanceForRelocation.y) / resolution, 0, maxValX - 1);
        int maxIterX = Mathf.Clamp((herdPosition.x + minMaxDistanceForRelocation.y) / resolution, 0, maxValX - 1);
        int minIterY = Mathf.Clamp((herdPosition.y - minMaxDistanceForRelocation.y) / resolution, 0, maxValY - 1);
        int maxIterY = Mathf.Clamp((herdPosition.y + minMaxDistanceForRelocation.y) / resolution, 0, maxValY - 1);
        int minXForRemoval = Mathf.Clamp((herdPosition.x - minMaxDistanceForRelocation.x) / resolution, 0, maxValX - 1);
        int maxXForRemoval = Mathf.Clamp((herdPosition.x + minMaxDistanceForRelocation.x) / resolution, 0, maxValX - 1);
        int minYForRemoval = Mathf.Clamp((herdPosition.y - minMaxDistanceForRelocation.x) / resolution, 0, maxValY - 1);
        int maxYForRemoval = Mathf.Clamp((herdPosition.y + minMaxDistanceForRelocation.x) / resolution, 0, maxValY - 1);
        // For example, with position (50,50), distances (10,30) and resolution 10, cells 2..8 are
        // walked on each axis and the inner bounds are 4..6. Only (5,5) is skipped, so 48 cells
        // are processed.
        for (int x = minIterX; x <= maxIterX; x++)
        {
            for (int y = minIterY; y <= maxIterY; y++)
            {
                // Only cells strictly inside the inner square are left out.
                if (x <= minXForRemoval || x >= maxXForRemoval || y <= minYForRemoval || y >= maxYForRemoval)
                {
                    Vector2Int pos = new Vector2Int(x, y);
                    processCell(pos);
                }
            }
        }
    }
}

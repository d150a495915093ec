/*
 * Spiral searches walk outward from a start cell one offset per step. They keep in-bounds cells
 * that pass a walkability and spacing filter, wrap each one as a GridObjectPositionWrapper, and
 * pass it to a caller delegate that can end the walk by returning false. The NPC and animal
 * versions read WorldManager's map and size, while the map-generation version takes explicit
 * column and row counts and has a fixed step budget. DrawEllipseFill visits the cells of a filled
 * ellipse through a similar stop-on-false delegate. GetSurroundingPositions returns unchecked
 * neighbour cells, FilterValidGridObjects drops cells that are off the map or not walkable, and
 * SortGridObjectsByDistanceToTarget orders a list by distance; the last three tests compare
 * positions as unit squares.
 */
using System.Collections.Generic;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lets a bare cell position sit in any IGridObject list; the position is a public field, so
/// changing it after construction changes what GetPosInGrid returns.
/// </summary>
public class GridObjectPositionWrapper : IGridObject
{
    public Vector3Int posInGrid;
    public GridObjectPositionWrapper(Vector3Int posInGrid)
    {
        this.posInGrid = posInGrid;
    }

    public Vector3Int GetPosInGrid()
    {
        return posInGrid;
    }

}



public static class GridObjectUtils
{
    /// <summary>
    /// Called for each accepted cell after it has been added to the result; returning false ends
    /// the search, so the last cell in the list is the one that stopped it.
    /// </summary>
    public delegate bool ProcessPosition(Vector3Int position);

    /// <summary>
    /// Square spiral, counterclockwise, that starts at the start cell and then steps right: offsets
    /// run (0,0),(1,0),(1,1),(0,1),(-1,1),(-1,0),(-1,-1),(0,-1),(1,-1),(2,-1) and so on, so each
    /// ring one step further out is finished before the next begins. Only cells inside the map that
    /// are NPC-walkable (unless ignoreFriction is set) are kept.
    /// </summary>
    public static List<IGridObject> SearchWalkablePositionsInCircle(Vector2Int startingPos, ProcessPosition positionDelegate, bool ignoreSpawn = false, int evenAdd = 0, int evenSpread = 1, bool ignoreFriction = false)
    {
        List<IGridObject> returnList = new List<IGridObject>();
        // dx,dy is the current offset from the start and delta_x,delta_y is the step direction; at
        // offset (0,0) the first turn rotates the direction (0,-1) to point right.
        int dx = 0, dy = 0, t, delta_x = 0, delta_y = -1;
        // With ignoreSpawn the walk begins at offset (1,0), already heading right, so the start
        // cell itself is never visited and the rest of the order is unchanged.
        if (ignoreSpawn)
        {
            dx = 1;
            dy = 0;
            delta_x = 1;
            delta_y = 0;
        }
        int maxIterations = 0;
        var worldSize = WorldManager.instance.GetWorldSize();
        var totalMapSize = worldSize.x * worldSize.y;
        // A square of side twice the longer map edge plus one, in steps, is enough for the spiral
        // to pass every tile wherever the start lies inside the map.
        var spiralSide = 2 * Mathf.Max(worldSize.x, worldSize.y) + 1;
        maxIterations = Mathf.Max(totalMapSize * 2, spiralSide * spiralSide);

        while (maxIterations > 0)
        {
            maxIterations--;
            Vector3Int newPosition = new Vector3Int(startingPos.x + dx, startingPos.y + dy, 0);
            if (WorldManager.IsWithinMapBoundaries(newPosition))
            {
                if (ignoreFriction || WorldManager.instance.mapData[newPosition.x, newPosition.y].IsNPCWalkable())
                {
                    // Spacing filter: with evenSpread 1 every offset passes. With evenSpread 2 and
                    // evenAdd 0, offset (2,0) gives 0 and 0 and is kept, while (1,0) gives 1 and 0
                    // and is skipped; evenAdd shifts which offsets match.
                    if ((dx + evenAdd) % evenSpread == (dy + evenAdd) % evenSpread)
                    {
                        returnList.Add(new GridObjectPositionWrapper(newPosition));
                        if (!positionDelegate(newPosition))
                        {
                            break;
                        }
                    }
                }
            }

            // Turns happen at the spiral's corners: on the diagonal dx==dy, on the left-hand
            // diagonal dx==-dy, and at dx==1-dy, which lies one step past the lower-right diagonal
            // so that each new ring starts one cell further out. A turn rotates the direction a
            // quarter turn counterclockwise; for example, (1,0) becomes (0,1).
            if (dx == dy || (dx < 0 && dx == -dy) || (dx > 0 && dx == 1 - dy))
            {
                t = delta_x;
                delta_x = -1 * delta_y;
                delta_y = t;
            }
            dx += delta_x;
            dy += delta_y;
        }
        return returnList;
    }

    /// <summary>
    /// Same spiral, spacing filter and stop rule as SearchWalkablePositionsInCircle, so cells are
    /// produced in the same order; only the walkability test differs, using IsAnimalWalkable.
    /// </summary>
    public static List<IGridObject> SearchWalkablePositionsInCircleAnimal(Vector2Int startingPos, ProcessPosition positionDelegate, bool ignoreSpawn = false, int evenAdd = 0, int evenSpread = 1, bool ignoreFriction = false)
    {
        List<IGridObject> returnList = new List<IGridObject>();
        int dx = 0, dy = 0, t, delta_x = 0, delta_y = -1;
        if (ignoreSpawn)
        {
            dx = 1;
            dy = 0;
            delta_x = 1;
            delta_y = 0;
        }
        int maxIterations = 0;
        var worldSize = WorldManager.instance.GetWorldSize();
        var totalMapSize = worldSize.x * worldSize.y;
        var spiralSide = 2 * Mathf.Max(worldSize.x, worldSize.y) + 1;
        maxIterations = Mathf.Max(totalMapSize * 2, spiralSide * spiralSide);

        while (maxIterations > 0)
        {
            maxIterations--;
            Vector3Int newPosition = new Vector3Int(startingPos.x + dx, startingPos.y + dy, 0);
            if (WorldManager.IsWithinMapBoundaries(newPosition))
            {
                if (ignoreFriction || WorldManager.instance.mapData[newPosition.x, newPosition.y].IsAnimalWalkable())
                {
                    if ((dx + evenAdd) % evenSpread == (dy + evenAdd) % evenSpread)
                    {
                        returnList.Add(new GridObjectPositionWrapper(newPosition));
                        if (!positionDelegate(newPosition))
                        {
                            break;
                        }
                    }
                }
            }

            if (dx == dy || (dx < 0 && dx == -dy) || (dx > 0 && dx == 1 - dy))
            {
                t = delta_x;
                delta_x = -1 * delta_y;
                delta_y = t;
            }
            dx += delta_x;
            dy += delta_y;
        }
        return returnList;
    }

    /// <summary>
    /// Map-generation variant: bounds come from worldColumns and worldRows instead of WorldManager,
    /// and no walkability is tested, so every in-bounds cell that passes the spacing filter is
    /// offered.
    /// </summary>
    public static List<IGridObject> SearchWalkablePositionsInCircleForMapGeneration(Vector2Int startingPos, ProcessPosition positionDelegate, int worldColumns, int worldRows, bool ignoreSpawn = false, int evenAdd = 0, int evenSpread = 1)
    {
        List<IGridObject> returnList = new List<IGridObject>();
        int dx = 0, dy = 0, t, delta_x = 0, delta_y = -1;
        if (ignoreSpawn)
        {
            dx = 1;
            dy = 0;
            delta_x = 1;
            delta_y = 0;
        }
        WorldManager.instance.GetWorldSize();
        // Fixed budget of 4096 steps: 63 by 63 is 3969, so the spiral fully covers offsets up to
        // 31 tiles from the start on each axis, plus part of the next ring; on larger maps the
        // search ends before reaching every cell.
        int maxIterations = 4096;

        while (maxIterations > 0)
        {
            maxIterations--;
            Vector3Int newPosition = new Vector3Int(startingPos.x + dx, startingPos.y + dy, 0);
            if (IsWithinMapBoundaries(newPosition, worldColumns, worldRows))
            {
                if ((dx + evenAdd) % evenSpread == (dy + evenAdd) % evenSpread)
                {
                    returnList.Add(new GridObjectPositionWrapper(newPosition));
                    if (!positionDelegate(newPosition))
                    {
                        break;
                    }
                }
            }

            if (dx == dy || (dx < 0 && dx == -dy) || (dx > 0 && dx == 1 - dy))
            {
                t = delta_x;
                delta_x = -1 * delta_y;
                delta_y = t;
            }
            dx += delta_x;
            dy += delta_y;
        }
        return returnList;
    }

    /// <summary>
    /// Half-open bounds: x runs from 0 to worldColumns-1 and y from 0 to worldRows-1; with 10
    /// columns, for example, x 10 is outside.
    /// </summary>
    public static bool IsWithinMapBoundaries(Vector3Int pos, int worldColumns, int worldRows)
    {
        if (pos.x >= 0 && pos.y >= 0 && pos.x < worldColumns && pos.y < worldRows)
        {
            return true;
        }
        return false;
    }

    public static bool IsWithinMapBoundaries(Vector2Int pos, int worldColumns, int worldRows)
    {
        return IsWithinMapBoundaries(new Vector3Int(pos.x, pos.y, 0), worldColumns, worldRows);

    }

    public delegate bool ProcessPosition2D(Vector2Int position);
    /// <summary>
    /// elipseWidth and elipseHeight are half-extents, so the centre row spans 2*elipseWidth+1
    /// cells. Cells off the map are skipped without calling the delegate, and a false return from
    /// the delegate stops the whole fill.
    /// </summary>
    public static void DrawEllipseFill(Vector2Int origin, int elipseWidth, int elipseHeight, ProcessPosition2D positionDelegate, int worldWidth, int worldHeight)
    {
        // A cell (x,y) lies inside when x²/w² + y²/h² ≤ 1; multiplying through by w²h² gives x²·hh
        // + y²·ww ≤ hhww, which stays in integers.
        int hh = elipseHeight * elipseHeight;
        int ww = elipseWidth * elipseWidth;
        int hhww = hh * ww;
        int maxExtent = elipseWidth;
        int prevExtent = 0;

        // Draw central row
        for (int x = -elipseWidth; x <= elipseWidth; x++)
        {
            Vector2Int posToApply = new Vector2Int(origin.x + x, origin.y);
            if (IsWithinMapBoundaries(posToApply, worldWidth, worldHeight) && !positionDelegate(posToApply))
            {
                return;
            }
        }

        // Draw rows above and below
        for (int y = 1; y <= elipseHeight; y++)
        {
            // Each row's half-width is found by counting down from the previous half-width minus
            // (previous shrink − 1). Example with w 3, h 2 (hh 4, ww 9, hhww 36): row 1 starts at
            // 4, rejects 4 (73) and 3 (45), and takes 2 (25); row 2 starts at 2, rejects 2 (52)
            // and 1 (40), and ends at 0.
            int selectedExtent = maxExtent - (prevExtent - 1);
            // The count stops at 0 without testing that value, so every row, including the
            // outermost, draws at least the centre column.
            while (selectedExtent > 0)
            {
                if (selectedExtent * selectedExtent * hh + (y * y * ww) <= hhww)
                {
                    break; // Break once we find a shape that's within the boundries
                }
                selectedExtent--;
            }
            // prevExtent records how much the half-width just shrank, which sets the starting
            // point of the next row's search.
            prevExtent = maxExtent - selectedExtent;
            maxExtent = selectedExtent;

            // For each x, the row below (origin.y - y) is drawn before the row above, so both
            // halves fill together and a stop in either ends the fill.
            for (int x = -maxExtent; x <= maxExtent; x++)
            {
                Vector2Int posToApply = new Vector2Int(origin.x + x, origin.y + (-y));
                if (IsWithinMapBoundaries(posToApply, worldWidth, worldHeight) && !positionDelegate(posToApply))
                {
                    return;
                }
                posToApply = new Vector2Int(origin.x + x, origin.y + y);
                if (IsWithinMapBoundaries(posToApply, worldWidth, worldHeight) && !positionDelegate(posToApply))
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Offsets come from the first four rows of Dictionaries.directions, or the first eight when
    /// diagonal is set. Results are not bounds-checked, and the centre cell, when included, is
    /// added last.
    /// </summary>
    public static List<IGridObject> GetSurroundingPositions(Vector3Int pos, bool diagonal = false, bool excludeMiddle = true)
    {
        var list = new List<IGridObject>();

        int maxCount = 4;
        if (diagonal)
        {
            maxCount = 8;
        }
        for (int i = 0; i < maxCount; i++)
        {


            GridObjectPositionWrapper gridpos = new GridObjectPositionWrapper(new Vector3Int(pos.x + Dictionaries.directions[i, 0], pos.y + Dictionaries.directions[i, 1], 0));
            list.Add(gridpos);
        }
        if (!excludeMiddle)
        {
            GridObjectPositionWrapper gridpos = new GridObjectPositionWrapper(new Vector3Int(pos.x, pos.y, 0));
            list.Add(gridpos);
        }
        return list;
    }

    /// <summary>
    /// Keeps the input order and drops cells outside the map; when testFriction is true it also
    /// drops cells that are not NPC-walkable.
    /// </summary>
    public static List<IGridObject> FilterValidGridObjects(List<IGridObject> toFilter, bool testFriction = true)
    {
        List<IGridObject> output = new List<IGridObject>();

        for (int i = 0; i < toFilter.Count; i++)
        {
            Vector3Int pos = toFilter[i].GetPosInGrid();
            if (WorldManager.IsWithinMapBoundaries(pos))
            {
                if (testFriction)
                {
                    if (WorldManager.instance.mapData[pos.x, pos.y].IsNPCWalkable())
                    {
                        output.Add(toFilter[i]);
                    }
                }
                else
                {
                    output.Add(toFilter[i]);
                }
            }
        }
        return output;
    }

    /// <summary>
    /// Lists with fewer than two entries are returned as the same instance; otherwise a new list is
    /// built. A nonzero distanceCutoff keeps only entries strictly closer than it: with a cutoff of
    /// 3, an offset of (2,2) is kept (8 &lt; 9) but (3,0) is dropped (9).
    /// </summary>
    public static List<IGridObject> SortGridObjectsByDistanceToTarget(List<IGridObject> toSort, Vector3Int targetPos, float distanceCutoff = 0)
    {
        if (toSort.Count < 2)
        {
            return toSort;
        }
        List<IGridObject> toSortFiltered = new List<IGridObject>(toSort.Count);
        if (distanceCutoff != 0)
        {
            float sqrDistanceCutOff = distanceCutoff * distanceCutoff;
            for (int i = 0; i < toSort.Count; i++)
            {
                if ((targetPos - toSort[i].GetPosInGrid()).sqrMagnitude < sqrDistanceCutOff)
                {
                    toSortFiltered.Add(toSort[i]);
                }

            }
        }
        else
        {
            toSortFiltered.AddRange(toSort);
        }

        Vector3Int checkPos = targetPos;
        // Sorts ascending by squared integer distance, which gives the same order as true distance
        // without a square root; List.Sort is not stable, so entries at equal distance can come
        // out in any order.
        toSortFiltered.Sort((objA, objB) =>
        {
            int disA = (checkPos - objA.GetPosInGrid()).sqrMagnitude;
            int disB = (checkPos - objB.GetPosInGrid()).sqrMagnitude;
            return disA - disB;
        });
        return toSortFiltered;
    }

    public static bool TestPositionCollisionInGrid(Vector3 pos1, Vector3 pos2)
    {
        // Treats each position as a unit square centred on it and reports strict overlap, i.e.
        // |Δx| < 1 and |Δy| < 1; squares that only touch, such as cells one apart, do not collide.
        return (pos1.x - 0.5f) < (pos2.x + 0.5f) && (pos1.x + 0.5f) > (pos2.x - 0.5f) && (pos1.y - 0.5f) < (pos2.y + 0.5f) && (pos1.y + 0.5f) > (pos2.y - 0.5f);
    }

    public static bool TestOneCellExtendedPositionCollisionInGrid(Vector3 pos1, Vector3 pos2)
    {
        // Same test with pos1 widened to a 3-by-3 square, so it holds when |Δx| < 2 and |Δy| < 2;
        // for whole-cell positions that means pos2 is pos1's cell or one of its eight neighbours.
        return (pos1.x - 1.5f) < (pos2.x + 0.5f) && (pos1.x + 1.5f) > (pos2.x - 0.5f) && (pos1.y - 1.5f) < (pos2.y + 0.5f) && (pos1.y + 1.5f) > (pos2.y - 0.5f);
    }

    public static bool TestPositionIsNeighbour(Vector3Int pos1, Vector3Int pos2)
    {
        // A squared length under 2 accepts the same cell or a cell one step along a single axis; a
        // diagonal step gives 2 and is rejected, and any difference in z also counts.
        return ((pos1 - pos2).sqrMagnitude < 2);
    }
}

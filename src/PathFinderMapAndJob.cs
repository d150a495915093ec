/*
 * Finds routes on weighted tile grids with A* and caches them per map. A FindPathRequest names
 * start, end and map type, and builds a key from both cells' flat grid indices. FindPathJob runs
 * the search as a Unity job over a cost grid, where 0 blocks a cell and any other value is the
 * price of stepping onto it, and appends the route to a native list. PathFinderMap owns one cost
 * grid and fills each cell through the rule chosen for its map type. It keys found paths in a
 * cache, clears that cache whenever a cell is rebuilt, and saves it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Collections;
using Unity.Jobs;
using Unity.Collections;
using ProjectDawn.Collections;
using Unity.Mathematics;

/// <summary>
/// One cell's search state. G is the cost so far and F is G plus the distance estimate used for
/// ordering. PX and PY are the cell it was reached from. Status is 0 for untouched (cleared
/// memory), 1 for queued and 2 for expanded.
/// </summary>
public struct PathFinderCalcGridNode
{
    public float F;
    public float G;
    public ushort PX;
    public ushort PY;
    public Byte Status;

    public PathFinderCalcGridNode(float F, float G, ushort PX, ushort PY, byte Status)
    {
        this.F = F;
        this.G = G;
        this.PX = PX;
        this.PY = PY;
        this.Status = Status;
    }
}

/// <summary>
/// Orders flat cell indices by the F of their nodes in the given array, lowest first; equal F
/// compares as 0.
/// </summary>
class ComparePFNodeMatrix : IComparer<int>
{
    PathFinderCalcGridNode[] mMatrix;

    public ComparePFNodeMatrix(PathFinderCalcGridNode[] matrix)
    {
        mMatrix = matrix;
    }

    public int Compare(int a, int b)
    {
        if (mMatrix[a].F > mMatrix[b].F)
            return 1;
        else if (mMatrix[a].F < mMatrix[b].F)
            return -1;
        return 0;
    }
}

public struct FindPathRequest
{
    public Vector3Int start;
    public Vector3Int end;
    public PathfindingMapType mapType;
    public int mapID;
    public Vector2Int storedPathKey;
    public float timestamp;

    public FindPathRequest(Vector3Int start, Vector3Int end, PathfindingMapType mapType, int mapID = 0)
    {
        this.start = start;
        this.end = end;
        this.mapType = mapType;
        this.mapID = mapID;

        // The flat index puts y in the high bits: were mGridYLog2 8, the cell at x 3, y 2 would
        // give 2 * 256 + 3 = 515. The key is (start index, end index), and z is ignored.
        int hashStart = (start.y << PathFinderFast.mGridYLog2) + start.x;
        int hashEnd = (end.y << PathFinderFast.mGridYLog2) + end.x;

        timestamp = Time.realtimeSinceStartup;
        storedPathKey = new Vector2Int(hashStart, hashEnd);
    }

    public bool IsDeprecated()
    { 
        // A request counts as stale once more than 10 seconds of real time have passed since it
        // was built; that clock ignores game speed and pause.
        return Time.realtimeSinceStartup - timestamp > 10f;
    }

    public bool IsAnimalType()
    {
        return mapType == PathfindingMapType.AnimalDefault
            || mapType == PathfindingMapType.AnimalAllowFences
            || mapType == PathfindingMapType.AnimalAllowFencesAndDoors;
    }

    /// <summary>
    /// Start and end hashes go in sorted, so a request from A to B hashes the same as one from B to
    /// A with the same map type and ID.
    /// </summary>
    public override int GetHashCode()
    {
        int startHash = start.GetHashCode();
        int endHash = end.GetHashCode();

        return new Vector4
        (
            (int)mapType,
            mapID,
            startHash <= endHash ? startHash : endHash,
            startHash <= endHash ? endHash : startHash
        ).GetHashCode();
    }
}

/// <summary>
/// Decoding an index by masking with mGridXMinus1 and shifting by mGridYLog2 returns the original x
/// and y only when mGridX is a power of two equal to 1 &lt;&lt; mGridYLog2 and mGridXMinus1 is
/// mGridX - 1. gridData must use the same layout.
/// </summary>
public struct FindPathJob : IJob
{
    public int mGridYLog2;
    public int mGridX;
    public int mGridY;
    public float mHEstimate;
    public int mGridXMinus1;

    [ReadOnly]
    public NativeArray<float> gridData;

    public int2 start;
    public int2 end;
    NativeList<Vector3Int> storedPath;

    public FindPathJob(int mGridYLog2, int mGridX, int mGridY, float mHEstimate, int mGridXMinus1, NativeArray<float> gridData, int2 start, int2 end, NativeList<Vector3Int> storedPath)
    {
        this.mGridYLog2 = mGridYLog2;
        this.mGridX = mGridX;
        this.mGridY = mGridY;
        this.mHEstimate = mHEstimate;
        this.mGridXMinus1 = mGridXMinus1;
        this.gridData = gridData;
        this.start = start;
        this.end = end;
        this.storedPath = storedPath;
    }

    public void Execute()
    {
        int hashStart = (start.y << mGridYLog2) + start.x;
        int hashEnd = (end.y << mGridYLog2) + end.x;

        // ClearMemory makes every node start with Status 0. Both containers are TempJob
        // allocations, disposed at the end of Execute.
        NativeArray<PathFinderCalcGridNode> mCalcGrid = new NativeArray<PathFinderCalcGridNode>(mGridX * mGridY, Allocator.TempJob, NativeArrayOptions.ClearMemory);
        NativeHeapPriorityQueue<float, int> mOpen = new NativeHeapPriorityQueue<float, int>(Allocator.TempJob);

        float newG = 0;
        float h = 0;
        ushort lastX = (ushort)start.x;
        ushort lastY = (ushort)start.y;
        int lastI = 0;
        ushort newX = 0;
        ushort newY = 0;
        int loop = 0;
        bool routeFound = false;

        ++loop;
        // The start node is its own parent, which is what ends the walk back along parents. Its G
        // is mHEstimate rather than 0; that adds the same constant to every later G and F, so the
        // order of the queue is unchanged.
        mCalcGrid[hashStart] = new PathFinderCalcGridNode(0, mHEstimate, lastX, lastY, 1);
        // The start cell is queued even when its cost is zero (an agent standing where a wall has
        // begun to be built), so a route can lead off it.
        PathFinderCalcGridNode startNode = mCalcGrid[hashStart];
        mOpen.Enqueue(ref startNode.F, ref hashStart);

        // At most 15000 expansions run. If the cap is reached, or the queue empties before the end
        // cell comes out, routeFound stays false and storedPath gets nothing.
        while (!mOpen.IsEmpty && loop < 15000)
        {
            hashStart = mOpen.Dequeue();
            // A cell can sit in the queue several times, once per improvement of its cost. Entries
            // that come out after the cell has already been expanded are skipped here.
            if (mCalcGrid[hashStart].Status != 2)
            {
                lastX = (ushort)(hashStart & mGridXMinus1);
                lastY = (ushort)(hashStart >> mGridYLog2);

                // The end is checked when it is dequeued, not when it is first reached, so its
                // lowest-F entry decides the route.
                if (hashStart == hashEnd)
                {
                    mCalcGrid[hashStart] = new PathFinderCalcGridNode(mCalcGrid[hashStart].F, mCalcGrid[hashStart].G, mCalcGrid[hashStart].PX, mCalcGrid[hashStart].PY, 2);
                    routeFound = true;
                    break;
                }

                for (int i = 0; i < 4; i++)
                {
                    // An offset that would take x or y below 0 wraps the ushort to a large value,
                    // which the bound check below rejects just like a cell past the far edge.
                    newX = (ushort)(lastX + PathFinderFast.mDirection[i * 2]);
                    newY = (ushort)(lastY + PathFinderFast.mDirection[1 + i * 2]);
                    lastI = (newY << mGridYLog2) + newX;
                    // A cost of 0 marks a blocked cell; any other value is added to G as the price
                    // of entering that cell.
                    if (newX < mGridX && newY < mGridY && gridData[lastI] != 0)
                    {
                        newG = mCalcGrid[hashStart].G + gridData[lastI];

                        // A neighbour is written when it was never touched, or when this route
                        // reaches it more cheaply; the second case also reopens an expanded cell.
                        if ((mCalcGrid[lastI].Status != 1 && mCalcGrid[lastI].Status != 2) || mCalcGrid[lastI].G > newG)
                        {
                            // The estimate is twice the straight-line distance to the end, cut to
                            // an int: a neighbour 3 across and 4 up from the end gets 2 * 5 = 10.
                            h = (int)(2 * Math.Sqrt(Math.Pow(newX - end.x, 2) + Math.Pow(newY - end.y, 2)));

                            mCalcGrid[lastI] = new PathFinderCalcGridNode(newG + h, newG, lastX, lastY, 1);

                            float f = newG + h;
                            mOpen.Enqueue(ref f, ref lastI);
                        }
                    }
                }
                ++loop;
                mCalcGrid[hashStart] = new PathFinderCalcGridNode(mCalcGrid[hashStart].F, mCalcGrid[hashStart].G, mCalcGrid[hashStart].PX, mCalcGrid[hashStart].PY, 2);
            }
        }

        if (routeFound)
        {
            NativeList<Vector3Int> reversedPath = new NativeList<Vector3Int>(Allocator.TempJob);
            PathFinderCalcGridNode node = mCalcGrid[(end.y << mGridYLog2) + end.x];
            Vector3Int endposition = new Vector3Int(end.x, end.y, 0);

            // Parents are followed from the end until a cell is reached whose parent is itself,
            // which is only the start cell. reversedPath therefore holds the route from end back to
            // start.
            while (endposition.x != node.PX || endposition.y != node.PY)
            {
                reversedPath.Add(ref endposition);
                int pX = node.PX;
                int pY = node.PY;
                node = mCalcGrid[(pY << mGridYLog2) + pX];

                endposition.x = pX;
                endposition.y = pY;
            }

            // The start cell is added too, so the route includes both ends. A start equal to the
            // end yields a one-cell route.
            reversedPath.Add(ref endposition);

            for (int i = 0; i < reversedPath.Length; i++)
            {
                // Copying from the back turns the end-to-start list into start-to-end order,
                // appended after anything already in storedPath.
                storedPath.Add(reversedPath[reversedPath.Length - 1 - i]);
            }
            reversedPath.Dispose();
        }

        mCalcGrid.Dispose();
        mOpen.Dispose();
    }
}

[System.Serializable]
public class PathfinderMapSaveData : ISerializableItem
{
    /// <summary>
    /// storedKeys and storedPaths are parallel: the path at index i was cached under the key at
    /// index i.
    /// </summary>
    public Vector2Int[] storedKeys;
    public List<Vector3Int>[] storedPaths;
    [SerializeReference]
    public List<Vector2Int>[] pathsGoingThroughLocation;
}

/// <summary>
/// A cell at x i, y j sits at grid index (j &lt;&lt; mGridYLog2) + i. Cells outside actualWorldSize
/// are never rebuilt and keep the 0 from ClearMemory, so they stay blocked.
/// </summary>
public class PathFinderMap : ISerializable
{
    PathfindingMapType type;
    int mapID;
    public Dictionary<Vector2Int, List<Vector3Int>> storedPaths;
    public NativeArray<float> grid;
    Vector2Int actualWorldSize;

    /// <summary>
    /// Chosen once in the constructor from the map type; the rule writes one cell's cost into grid.
    /// </summary>
    RebuildGridAtPosDelegate rebuildGridAtPos;

    /// <summary>
    /// mapID is read by the per-type rules: as a family's number ID for the family maps, and as a
    /// GuardAwarenessIntensity value for the criminal map.
    /// </summary>
    public PathFinderMap(PathfindingMapType type, int mapID, Vector2Int worldSize)
    {
        this.type = type;
        this.mapID = mapID;
        actualWorldSize = worldSize;
        storedPaths = new Dictionary<Vector2Int, List<Vector3Int>>();
        grid = new NativeArray<float>(PathFinderFast.mGridX * PathFinderFast.mGridY, Allocator.Persistent, NativeArrayOptions.ClearMemory);

        switch (type)
        {
            case PathfindingMapType.NPCPassAllDoors:
                rebuildGridAtPos = RebuildGridAtPosNPC;
                break;

            case PathfindingMapType.AnimalDefault:
                rebuildGridAtPos = RebuildGridAtPosAnimalDefault;
                break;

            case PathfindingMapType.AnimalAllowFences:
                rebuildGridAtPos = RebuildGridAtPosAnimalAllowFences;
                break;

            case PathfindingMapType.AnimalAllowFencesAndDoors:
                rebuildGridAtPos = RebuildGridAtPosAnimalAllowFencesAndDoors;
                break;

            case PathfindingMapType.FamilyNormal:
                rebuildGridAtPos = RebuildGridAtPosFamilyNormal;
                break;

            case PathfindingMapType.FamilyCriminal:
                rebuildGridAtPos = RebuildGridAtPosFamilyCriminal;
                break;

            case PathfindingMapType.Criminal:
                rebuildGridAtPos = RebuildGridAtPosCriminal;
                break;

            case PathfindingMapType.Visitor:
                rebuildGridAtPos = RebuildGridAtPosVisitor;
                break;
        }
    }

    public float GetGridValue(int i, int j)
    {
        return grid[(j << PathFinderFast.mGridYLog2) + i];
    }

    public float GetGridValue(int k)
    {
        return grid[k];
    }

    /// <summary>
    /// A key found as stored returns the cached list itself, so changing that list alters the
    /// cache. A key found only swapped returns a new reversed copy. A missing or empty path returns
    /// null.
    /// </summary>
    public List<Vector3Int> TryToGetPath(Vector2Int pathKey)
    {
        List<Vector3Int> path;
        storedPaths.TryGetValue(pathKey, out path); // Example: Path calculated from 5 to 10

        if(path == null)
        {
            Vector2Int oppositePathKey = new Vector2Int(pathKey.y, pathKey.x);
            if(storedPaths.TryGetValue(oppositePathKey, out List<Vector3Int> oppositePath)) // Example: 10 to 5, reversed can be used
            {
                path = new List<Vector3Int>();
                for(int i = oppositePath.Count - 1; i >= 0; i--)
                {
                    path.Add(oppositePath[i]);
                }
            }
        }

        return (path != null && path.Count > 0) ? path : null;
    }

    /// <summary>
    /// Unlike TryToGetPath, this counts a cached entry with an empty list as calculated.
    /// </summary>
    public bool PathWasCalculatedOnMap(Vector2Int pathKey)
    {
        Vector2Int oppositePathKey = new Vector2Int(pathKey.y, pathKey.x);
        return storedPaths.ContainsKey(pathKey) || storedPaths.ContainsKey(oppositePathKey);
    }

    public void RebuildGridFull()
    {
        // Clearing first drops every cached path, since any of them may cross a cell whose cost is
        // about to change.
        storedPaths.Clear();
        for (int i = 0; i < actualWorldSize.x; i++)
        {
            for (int j = 0; j < actualWorldSize.y; j++)
            {
                rebuildGridAtPos(i, j);
            }
        }
    }

    public void RebuildGridAtPos(int i, int j)
    {
        rebuildGridAtPos(i, j);
        // One changed cell clears the whole cache, because any cached path may pass through it.
        storedPaths.Clear();
    }

    /// <summary>
    /// A door lets the family through when the cell has no zone, when the zone can be entered
    /// freely, when it has no owner, or when the owner's number ID equals familyID.
    /// </summary>
    bool IsFamilyAllowedThroughDoor(Zone zone, int familyID)
    {
        return zone == null
            || zone.GetZoneAsset().CanEnterFreely()
            || !zone.IsOwned()
            || (zone.IsOwned() 
            && zone.GetZoneTenure().GetOwner().GetNumID() == familyID);
    }

    public void RebuildGridAtPosNPC(int i, int j)
    {
        float friction = WorldManager.instance.mapData[i, j].GetNPCFriction();
        grid[(j << PathFinderFast.mGridYLog2) + i] = friction;
    }

    public void RebuildGridAtPosCriminal(int i, int j)
    {
        float mapFriction = WorldManager.instance.mapData[i, j].GetNPCFriction();
        int mapGuardDetectValue = WorldManager.instance.mapData[i, j].guardDetectValue;
        float maxFrictionAllowed = WorldManager.instance.pathingData.maxFrictionInsideAllowedGuardDetection;
        int maxDetectValue = WorldManager.instance.pathingData.criminalGuardPostRadius;

        // mapID is cast to a GuardAwarenessIntensity to pick the allowed awareness. The cell's
        // detect value is capped at the guard post radius before the comparison.
        int maxGuardAwarenessValue = (WorldManager.instance.criminalPathingGuardAwarenessValue[(GuardAwarenessIntensity)mapID]);
        int valueAboveAllowedAwareness = Mathf.Min(mapGuardDetectValue, maxDetectValue) - maxGuardAwarenessValue;

        // Example: detect 6 with radius 5 and allowed awareness 4 gives 5 - 4 = 1 > 0, so the cell
        // is blocked. Detect 2 with maxFriction 3 gives 1 + 3 * 2 / 4 = 2.5. The cell's own
        // friction matters only when it is 0.
        if (mapFriction == 0 || valueAboveAllowedAwareness > 0)
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = 0;
        }
        else
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = 1 + (maxFrictionAllowed * mapGuardDetectValue / (maxGuardAwarenessValue));
        }
    }

    public void RebuildGridAtPosAnimalDefault(int i, int j)
    {
        float friction = WorldManager.instance.mapData[i, j].GetAnimalFriction();
        grid[(j << PathFinderFast.mGridYLog2) + i] = friction;
    }

    public void RebuildGridAtPosAnimalAllowFences(int i, int j)
    {
        float mapFriction = WorldManager.instance.mapData[i, j].GetAnimalFriction();

        Structure structure = WorldManager.instance.mapData[i, j].structure;
        StructureBehavior.DoorBehavior doorBehavior = (structure != null ? structure.GetStructureBehavior() as StructureBehavior.DoorBehavior : null);

        bool isAnyDoor = doorBehavior != null;
        bool isFenceDoor = doorBehavior != null && doorBehavior.IsFenceDoor();

        Wall wall = WorldManager.instance.mapData[i, j].wall;
        // Door checks come before the wall check. A fence door costs the jumpable override, any
        // other door keeps its map friction, and only a cell without a door can take the override
        // for a jumpable wall.
        if (isFenceDoor)
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = WorldManager.instance.GetJumpableWallOverrideFriction();
        }
        else if (isAnyDoor)
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = mapFriction;
        }
        else if (wall != null && wall.GetWallAsset().isAnimalJumpable)
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = WorldManager.instance.GetJumpableWallOverrideFriction();
        }
        else
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = mapFriction;
        }
    }

    public void RebuildGridAtPosAnimalAllowFencesAndDoors(int i, int j)
    {
        float mapFriction = WorldManager.instance.mapData[i, j].GetAnimalFriction();
        Structure structure = WorldManager.instance.mapData[i, j].structure;
        StructureBehavior.DoorBehavior doorBehavior = (structure != null ? structure.GetStructureBehavior() as StructureBehavior.DoorBehavior : null);

        bool isAnyDoor = doorBehavior != null;
        bool isFenceDoor = doorBehavior != null && doorBehavior.IsFenceDoor();

        Wall wall = WorldManager.instance.mapData[i, j].wall;
        if (isFenceDoor)
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = WorldManager.instance.GetJumpableWallOverrideFriction();
        }
        else if (isAnyDoor)
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = WorldManager.instance.GetJumpableWallOverrideFriction();
        }
        else if (wall != null && wall.GetWallAsset().isAnimalJumpable)
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = WorldManager.instance.GetJumpableWallOverrideFriction();
        }
        else
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = mapFriction;
        }
    }

    public void RebuildGridAtPosFamilyNormal(int i, int j)
    {
        float mapFriction = WorldManager.instance.mapData[i, j].GetNPCFriction();
        
        Structure structure = WorldManager.instance.mapData[i, j].structure;
        var doorBehavior = structure != null ? structure.GetStructureBehavior() as StructureBehavior.DoorBehavior : null;

        // Only door cells depend on the zone: a door the family may not use becomes blocked, and
        // every other cell keeps its NPC friction.
        if (doorBehavior != null)
        {
            Zone zone = WorldManager.instance.mapData[i, j].zone;
            if (IsFamilyAllowedThroughDoor(zone, mapID))
            {
                grid[(j << PathFinderFast.mGridYLog2) + i] = mapFriction;
            }
            else
            {
                grid[(j << PathFinderFast.mGridYLog2) + i] = 0;
            }
        }
        else
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = mapFriction;
        }
    }

    public void RebuildGridAtPosVisitor(int i, int j)
    {
        float mapFriction = WorldManager.instance.mapData[i, j].GetNPCFriction();

        Structure structure = WorldManager.instance.mapData[i, j].structure;
        var doorBehavior = structure != null ? structure.GetStructureBehavior() as StructureBehavior.DoorBehavior : null;

        if (doorBehavior != null)
        {
            Zone zone = WorldManager.instance.mapData[i, j].zone;
            // Visitors pass -1 as the family ID, so their doors open only through the no-zone,
            // free-entry or unowned cases.
            if (IsFamilyAllowedThroughDoor(zone, -1))
            {
                grid[(j << PathFinderFast.mGridYLog2) + i] = mapFriction;
            }
            else
            {
                grid[(j << PathFinderFast.mGridYLog2) + i] = 0;
            }
        }
        else
        {
            grid[(j << PathFinderFast.mGridYLog2) + i] = mapFriction;
        }
    }

    public void RebuildGridAtPosFamilyCriminal(int i, int j)
    {
        float mapFriction = WorldManager.instance.mapData[i, j].GetNPCFriction();

        Structure structure = WorldManager.instance.mapData[i, j].structure;
        var doorBehavior = structure != null ? structure.GetStructureBehavior() as StructureBehavior.DoorBehavior : null;

        bool isAnyDoor = doorBehavior != null;

        int mapGuardDetectValue = WorldManager.instance.mapData[i, j].guardDetectValue;
        float maxFrictionAllowed = WorldManager.instance.pathingData.maxFrictionInsideAllowedGuardDetection;
        int maxDetectValue = WorldManager.instance.pathingData.criminalGuardPostRadius;
        if (isAnyDoor)
        {
            Zone zone = WorldManager.instance.mapData[i, j].zone;
            if (IsFamilyAllowedThroughDoor(zone, mapID))
            {
                // A permitted door costs a flat 1, whatever its friction or guard detection.
                grid[(j << PathFinderFast.mGridYLog2) + i] = 1;
            }
            else
            {
                grid[(j << PathFinderFast.mGridYLog2) + i] = 0;
            }
        }
        else
        {
            // Cells without a door use the criminal rule, with the allowed awareness fixed at the
            // lockpicking-not-allowed level instead of taken from mapID.
            int maxGuardAwarenessValue = (WorldManager.instance.criminalPathingGuardAwarenessValue[CriminalActDefinition.lockpickingNotAllowedAwarness]);
            int valueAboveAllowedAwareness = Mathf.Min(mapGuardDetectValue, maxDetectValue) - maxGuardAwarenessValue;

            if (mapFriction == 0 || valueAboveAllowedAwareness > 0)
            {
                grid[(j << PathFinderFast.mGridYLog2) + i] = 0;
            }
            else
            {
                grid[(j << PathFinderFast.mGridYLog2) + i] = 1 + (maxFrictionAllowed * mapGuardDetectValue / (maxGuardAwarenessValue));
            }
        }
    }

    #region Serialization
    public ISerializableItem Serialize()
    {
        PathfinderMapSaveData saveData = new PathfinderMapSaveData();

        // Each path is copied, so the save data does not change when the live cache does.
        saveData.storedKeys = new Vector2Int[storedPaths.Count];
        saveData.storedPaths = new List<Vector3Int>[storedPaths.Count];
        int i = 0;
        foreach (var kvp in storedPaths)
        {
            saveData.storedKeys[i] = kvp.Key;
            saveData.storedPaths[i] = new List<Vector3Int>(kvp.Value);
            i++;
        }

        return saveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveDataItem)
    {
        PathfinderMapSaveData saveData = saveDataItem as PathfinderMapSaveData;
        // The cache is replaced, not merged. A save with either array null loads an empty cache,
        // and a repeated key makes Dictionary.Add throw.
        storedPaths = new Dictionary<Vector2Int, List<Vector3Int>>();
        if(saveData.storedKeys != null && saveData.storedPaths != null)
        {
            for(int i = 0; i < saveData.storedKeys.Length; i++)
            {
                storedPaths.Add(saveData.storedKeys[i], new List<Vector3Int>(saveData.storedPaths[i]));
            }
        }
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }
    #endregion
}

using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Owns one cost map per walker kind, keyed by map type plus an id (awareness intensity for
/// criminal maps, organization id for family maps, 0 otherwise). Requests are queued, solved in
/// jobs during LateUpdate and cached per map by start/end key.
/// </summary>
public class PathFinderFast : MonoBehaviour
{
    //direction to check for neighboor nodes
    public static readonly sbyte[] mDirection =
    {
        0, -1, 1, 0, 0, 1, -1, 0, 1, -1, 1, 1, -1, 1, -1, -1
    };

    /// <summary>
    /// Set from the world-change event and consumed once per frame in LateUpdate, so several
    /// changes in one frame lead to a single rebuild.
    /// </summary>
    public static bool changePathfinderMaps = false;
    public static bool fullMapRebuild = false;

    //heuristic estimate
    public const float mHEstimate = 2.0f;

    //grid size
    public static ushort mGridX = 0, mGridY = 0,mGridXMinus1, mGridYLog2;

    /// <summary>
    /// Node status values in the calc grid; zero, the default of a fresh node, means never visited.
    /// </summary>
    public const byte mOpenNodeValue = 1;
    public const byte mCloseNodeValue = 2;
    public List<Vector3Int> partialMapRebuildList;
    public Dictionary<Tuple<PathfindingMapType, int>, PathFinderMap> pathfindersRegistry;
    public Vector2Int actualWorldSize;


    //used for performance
    public List<FindPathRequest> pathRequestsQueueNPC;
    public List<FindPathRequest> pathRequestsQueueAnimals;
    /// <summary>
    /// Holds every request that is queued or being solved; callers use it to tell whether their
    /// requests have left the queue.
    /// </summary>
    public HashSet<FindPathRequest> requestedPathsHashSet;
    private bool initDone;
    public int maxAvailableWorkers = 10;
    public int availableWorkers = 10;

    /// <summary>
    /// Initiates the PathFinder.
    /// </summary>
    /// <param name="worldSize">Size of the world.</param>
    public void Init(Vector2Int worldSize)
    {
        WorldManager.instance.worldHasChanged.AddListener(OnWorldHasChanged);
        NPCManager.instance.OnActiveOrganizationAdded.AddListener(OnNPCFamilyAdded);
        NPCManager.instance.OnActiveOrganizationRemoved.AddListener(OnNPCFamilyRemoved);
        NPCManager.instance.OnActiveOrganizationOwnerChanged.AddListener(OnNPCFamilyOwnerChanged);

        pathRequestsQueueNPC = new List<FindPathRequest>();
        pathRequestsQueueAnimals = new List<FindPathRequest>();
        requestedPathsHashSet = new HashSet<FindPathRequest>();
        actualWorldSize = worldSize;

        //these should later matter. used for performance on different cpus

        maxAvailableWorkers = JobsUtility.JobWorkerMaximumCount;
        // Two job workers are kept back from the pathfinding budget.
        availableWorkers = JobsUtility.JobWorkerCount - 2;
        // Rounds each side up to the next power of two so cell indices can be formed with shifts
        // and masks, e.g. a width of 100 gives 128.
        mGridX = (ushort)Math.Pow(2, Math.Ceiling(Math.Log(worldSize.x, 2)));
        mGridY = (ushort)Math.Pow(2, Math.Ceiling(Math.Log(worldSize.y, 2)));

        mGridXMinus1 = (ushort) (mGridX - 1);
        // The index is y shifted by log2 of the X size plus x, so each row holds the whole width.
        mGridYLog2 = (ushort) Math.Log(mGridX, 2);
        // After the rounding above this check can only fail for sizes that are not positive.
        if (Math.Log(mGridX, 2) != (int)Math.Log(mGridX, 2) || Math.Log(mGridY, 2) != (int)Math.Log(mGridY, 2))
        {
            throw new Exception("Invalid Grid, size in X and Y must be power of 2");
        }
        
        pathfindersRegistry = new Dictionary<Tuple<PathfindingMapType, int>, PathFinderMap>();
        pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.NPCPassAllDoors, 0),
            new PathFinderMap(PathfindingMapType.NPCPassAllDoors, 0, actualWorldSize));
        pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.Visitor, 0),
            new PathFinderMap(PathfindingMapType.Visitor, 0, actualWorldSize));
        pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalDefault, 0),
            new PathFinderMap(PathfindingMapType.AnimalDefault, 0, actualWorldSize));
        pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalAllowFences, 0),
            new PathFinderMap(PathfindingMapType.AnimalAllowFences, 0, actualWorldSize));
        pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalAllowFencesAndDoors, 0),
            new PathFinderMap(PathfindingMapType.AnimalAllowFencesAndDoors, 0, actualWorldSize));
        //Add criminal maps for specific awareness intensities
        foreach (GuardAwarenessIntensity guardAwarenessIntensity in Enum.GetValues(typeof(GuardAwarenessIntensity)))
        {
            pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.Criminal, (int)guardAwarenessIntensity),
                new PathFinderMap(PathfindingMapType.Criminal, (int)guardAwarenessIntensity, actualWorldSize));
        }

        //Add a pathfinder map for each organization that is owned by the settlement
        foreach (ActiveOrganization activeOrganization in NPCManager.instance.activeOrganizationDB.GetAllOrganizationsOfOwner(OrganizationOwner.Settlement))
        {
            pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyNormal, activeOrganization.GetNumID()),
                new PathFinderMap(PathfindingMapType.FamilyNormal, activeOrganization.GetNumID(), actualWorldSize));
            pathfindersRegistry.Add(new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyCriminal, activeOrganization.GetNumID()),
                new PathFinderMap(PathfindingMapType.FamilyCriminal, activeOrganization.GetNumID(), actualWorldSize));
        }

        partialMapRebuildList = new List<Vector3Int>();
        // Builds every map once; the flags are then cleared so changes reported during setup do
        // not cause a second full rebuild on the first frame.
        RebuildMaps(true);

        changePathfinderMaps = false;
        fullMapRebuild = false;

        initDone = true;
    }

    public void OnDestroy()
    {
        foreach (KeyValuePair<Tuple<PathfindingMapType, int>, PathFinderMap> pair in pathfindersRegistry)
        {
            if (pair.Value != null)
            {
                // Each map grid is native memory and has to be disposed by hand, or it leaks.
                pair.Value.grid.Dispose();
            }
        }
    }

    /// <summary>
    /// If a full map rebuild is flagged, regenerates the full map. Otherwise only the changed positions are regenerated.
    /// After the regeneration, the change list is cleared.
    /// </summary>
    /// <param name="fullMapRebuild">True to regenerate the full maps</param>
    private void RebuildMaps(bool fullMapRebuild)
    {
        //Regenerates full map if a full map rebuild is flagged
        if (fullMapRebuild)
        {
            RebuildGridFullOnAllMaps();
        }
        //else rebuilds only the changed positions
        else
        {
            // Positions are rebuilt in the order they were reported; duplicates are simply rebuilt
            // again.
            foreach (Vector3Int position in partialMapRebuildList)
            {
                RebuildGridAtPosOnAllMaps(position.x, position.y);
            }
        }

        // Cleared in both branches, because a full rebuild already covers every queued position.
        partialMapRebuildList.Clear();
    }

    /// <summary>
    /// Handles the processing of path requests and stores the resulting paths in their maps.
    /// </summary>
    private void LateUpdate()
    {
        //quit function, if the PathFinder isnt initiated, yet
        if (!initDone)
        {
            return;
        }

        //Rebuilds all Path Maps, that were flagged to be rebuilt
        if (changePathfinderMaps)
        {
            RebuildMaps(fullMapRebuild);
            // Listeners are told about the rebuild before any of this frame's paths are solved.
            WorldManager.instance.pathfinderHasChanged.Invoke(fullMapRebuild);
            changePathfinderMaps = false;
            fullMapRebuild = false;
        }

        List<FindPathRequest> validPathRequests = new List<FindPathRequest>();
        availableWorkers = JobsUtility.JobWorkerCount - 2;


        #region get valid requests from generic pathfinding queue, until maximum are reached

        int maxPathTotal = 30;
        // With a total of 30 this allows 29 NPC requests, leaving at least one slot for animals.
        // NPC requests are not checked against the total.
        int maxJobsPerFramePathFinder = Mathf.Max(maxPathTotal - 1, 1);
        int maxPathFindingNPCs = 10;
        int totalCount = 0;
        int countNPC = 0;
        int countAnimals = 0;

        //can handle up to x jobs per frame
        //check for requests to be handled from the NPC or Generic queue
        //so that players won't have to wait for better fps for generic AI.
        //Since they usually have less options to do something else, than waiting for their paths
        while (pathRequestsQueueNPC.Count > 0 && countNPC < maxJobsPerFramePathFinder)
        {
            FindPathRequest pathRequest = pathRequestsQueueNPC[0];
            pathRequestsQueueNPC.RemoveAt(0);
            Tuple<PathfindingMapType, int> key = new Tuple<PathfindingMapType, int>(pathRequest.mapType, pathRequest.mapID);
            //deprecates requests, which should be deleted from queue and destroys them, in order to avoid memory overflow
            if (!pathRequest.IsDeprecated() && pathfindersRegistry.ContainsKey(key))
            {
                validPathRequests.Add(pathRequest);
                totalCount += 1;
                countNPC += 1;
            }
            else
            {
                requestedPathsHashSet.Remove(pathRequest);
            }
        }

        //performance is reduced for animals to handle but up to 10 jobs per frame
        while (pathRequestsQueueAnimals.Count > 0 && totalCount < maxPathTotal && countAnimals < maxPathFindingNPCs)
        {
            FindPathRequest pathRequest = pathRequestsQueueAnimals[0];
            pathRequestsQueueAnimals.RemoveAt(0);
            Tuple<PathfindingMapType, int> key = new Tuple<PathfindingMapType, int>(pathRequest.mapType, pathRequest.mapID);
            //deprecates requests, which should be deleted from queue and destroys them, in order to avoid memory overflow
            if (!pathRequest.IsDeprecated() && pathfindersRegistry.ContainsKey(key))
            {
                validPathRequests.Add(pathRequest);
                totalCount += 1;
                countAnimals += 1;
            }
            else
            {
                requestedPathsHashSet.Remove(pathRequest);
            }
        }
        #endregion

        if (validPathRequests.Count > 0)
        {
            List<PathFinderMap> usedMaps = new List<PathFinderMap>();
            List<NativeList<Vector3Int>> results = new List<NativeList<Vector3Int>>();
            // Temp-job allocations last only a few frames, so they must be disposed this same
            // frame after CompleteAll.
            var handles = new NativeList<JobHandle>(Allocator.TempJob);

            #region Generate Jobs and run them, then store the results.

            foreach (FindPathRequest pathRequest in validPathRequests)
            {
                NativeArray<float> grid = pathfindersRegistry[new Tuple<PathfindingMapType, int>(pathRequest.mapType, pathRequest.mapID)].grid;
                NativeList<Vector3Int> jobPath = new NativeList<Vector3Int>(0, Allocator.TempJob);
                PathFinderMap usedMap = pathfindersRegistry[new Tuple<PathfindingMapType, int>(pathRequest.mapType, pathRequest.mapID)];

                //add the result that is now created and the used map, so that we can store the result in the correct map later.
                usedMaps.Add(usedMap);
                results.Add(jobPath);

                FindPathJob jobData = new FindPathJob(mGridYLog2,mGridX,mGridY,mHEstimate,mGridXMinus1,grid,new int2(pathRequest.start.x, pathRequest.start.y), new int2(pathRequest.end.x, pathRequest.end.y), jobPath);
                JobHandle handle = jobData.Schedule();
                handles.Add(handle);
            }

            // Blocks the main thread until every job is done, so the results can be read in the
            // same frame.
            JobHandle.CompleteAll(handles);
            #endregion

            #region store path results in maps
            int index = 0;
            foreach (FindPathRequest pathRequest in validPathRequests)
            {
                //Only gets stored, if it already doesn't exist
                if (!usedMaps[index].storedPaths.ContainsKey(pathRequest.storedPathKey))
                {
                    //Converts the Vector3Int covering Native.List into a normal List
                    List<Vector3Int> convertedResults = new List<Vector3Int>();
                    foreach (Vector3Int point in results[index])
                    {
                        // Any z value coming from the job is reset to 0.
                        convertedResults.Add(new Vector3Int(point.x, point.y, 0));
                    }

                    usedMaps[index].storedPaths.Add(pathRequest.storedPathKey, convertedResults);
                }

                //cleanup for blittable type.
                results[index].Dispose();
                
                //Removes the request as it was now finished
                requestedPathsHashSet.Remove(pathRequest);

                index++;
            }

            handles.Dispose();
            #endregion

        }
    }

    /// <summary>
    /// Removes references from events.
    /// </summary>
    private void OnDisable()
    {
        WorldManager.instance.worldHasChanged.RemoveListener(OnWorldHasChanged);
    }

    /// <summary>
    /// Called, when the world has changed. Marks the maps as to rebuild, and stores which positions were changed, so that we can decide a partial rebuild insted of rebuilding the map completely
    /// </summary>
    /// <param name="positions">Changed positions</param>
    private void OnWorldHasChanged(List<Vector3Int> positions)
    {
        changePathfinderMaps = true;
        // Positions pile up until the next LateUpdate; a partial rebuild skips any that fall
        // outside the grid.
        partialMapRebuildList.AddRange(positions);
    }

    /// <summary>
    /// Called if the owner of an organization changed, so the organization will or wont have a map.
    /// </summary>
    /// <param name="activeOrganization">The organization for which we will create/remove a map</param>
    /// <param name="oldController">Old controller owner</param>
    /// <param name="newController">New controller owner</param>
    private void OnNPCFamilyOwnerChanged(ActiveOrganization activeOrganization, OrganizationOwner oldController, OrganizationOwner newController)
    {
        // Gaining the settlement owner adds the maps and losing it removes them; a change between
        // two other owners does nothing.
        if (newController == OrganizationOwner.Settlement)
        {
            OnNPCFamilyAdded(activeOrganization);
        }
        else if (oldController == OrganizationOwner.Settlement)
        {
            OnNPCFamilyRemoved(activeOrganization);
        }
    }

    /// <summary>
    /// Called if an organization is destroyed/removed. Should remove the family maps from the registry.
    /// </summary>
    /// <param name="activeOrganization">The organization that was removed</param>
    private void OnNPCFamilyRemoved(ActiveOrganization activeOrganization)
    {
        int familyID = activeOrganization.GetNumID();
        // Removes the maps and disposes their native grids.
        if (pathfindersRegistry.TryGetValue(new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyNormal, familyID), out PathFinderMap normalMap))
            normalMap.grid.Dispose();
        if (pathfindersRegistry.TryGetValue(new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyCriminal, familyID), out PathFinderMap criminalMap))
            criminalMap.grid.Dispose();
        pathfindersRegistry.Remove(new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyNormal, familyID));
        pathfindersRegistry.Remove(new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyCriminal, familyID));
    }

    /// <summary>
    /// Called if a new organization is created. Should create a new map for the organization, that
    /// can then be used by it's members.
    /// </summary>
    /// <param name="activeOrganization">The organization that was created</param>
    private void OnNPCFamilyAdded(ActiveOrganization activeOrganization)
    {
        if (activeOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement)
            return;

        int familyID = activeOrganization.GetNumID();
        Tuple<PathfindingMapType, int> key = new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyNormal, familyID);
        // Checked so a repeated add event cannot throw a duplicate-key error. The new map is built
        // in full right away, since it would otherwise be empty until the next full rebuild.
        if (!pathfindersRegistry.ContainsKey(key))
        {
            var pathFinderMap = new PathFinderMap(key.first, key.second, actualWorldSize);
            pathfindersRegistry.Add(key, pathFinderMap);
            pathfindersRegistry[key].RebuildGridFull();
        }
        key = new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyCriminal, familyID);
        if (!pathfindersRegistry.ContainsKey(key))
        {
            var pathFinderMap = new PathFinderMap(key.first, key.second, actualWorldSize);
            pathfindersRegistry.Add(key, pathFinderMap);
            pathfindersRegistry[key].RebuildGridFull();
        }
    }

    /// <summary>
    /// Rebuild tile at given vector position for all path finder maps
    /// </summary>
    /// <param name="i">X coord</param>
    /// <param name="j">Y coord</param>
    public void RebuildGridAtPosOnAllMaps(int i, int j)
    {
        //checks for out of bound
        if (i >= mGridX || j >= mGridY || i < 0 || j < 0)
        {
            return;
        }

        foreach (KeyValuePair<Tuple<PathfindingMapType, int>, PathFinderMap> pair in pathfindersRegistry)
        {
            pair.Value.RebuildGridAtPos(i, j);
        }
    }

    /// <summary>
    /// Rebuilds the grids for all maps.
    /// </summary>
    public void RebuildGridFullOnAllMaps()
    {
        foreach (KeyValuePair<Tuple<PathfindingMapType, int>, PathFinderMap> pair in pathfindersRegistry)
        {
            pair.Value.RebuildGridFull();
        }
    }

    /// <summary>
    /// If the request was calculated already. This is only true, if the path is stored in the respective map.
    /// </summary>
    /// <param name="request">the FindPathRequest, with which the start/end points are defined</param>
    /// <returns>yes if the path is calculated, no if not yet</returns>
    public bool PathRequestWasCalculated(FindPathRequest request)
    {
        Tuple<PathfindingMapType, int> key = new Tuple<PathfindingMapType, int>(request.mapType, request.mapID);
        if (!pathfindersRegistry.ContainsKey(key))
        {
            return false;
        }

        return pathfindersRegistry[key].PathWasCalculatedOnMap(request.storedPathKey);
    }

    /// <summary>
    /// Try to get path by FindPathRequest on the defined map
    /// </summary>
    /// <param name="map">Tuple of map type and id</param>
    /// <param name="key">Key</param>
    public List<Vector3Int> TryToGetPath(Tuple<PathfindingMapType,int> map, Vector2Int key)
    {
        if (!pathfindersRegistry.ContainsKey(map))
        {
            return null;
        }

        return pathfindersRegistry[map].TryToGetPath(key);
    }


    /// <summary>
    /// Returns the PathKey for the given start and end points
    /// </summary>
    /// <param name="start">Start Vector in world</param>
    /// <param name="end">End Vector in world</param>
    /// <returns>PathKey</returns>
    public Vector2Int GetPathKey(Vector3Int start, Vector3Int end)
    {
        // Same packing as the grid index, e.g. with an X size of 128 (log 7) the cell (3, 2) gives
        // 2*128+3 = 259.
        int startKey =  (start.y << mGridYLog2) + start.x;
        int endKey = (end.y << mGridYLog2) + end.x;
        return new Vector2Int(startKey, endKey);
    }

    /// <summary>
    /// This function tries to get a path from start to end.
    ///  It will select the right map based on the pathPattern and allowed maps for the entity, i.g., family is required for family maps
    /// </summary>
    ///  <param name="start">Start vector</param>
    ///  <param name="end">End vector</param>
    ///  <param name="pathPattern">Defines which maps are used for pathfinding</param>
    ///  <param name="foundInMap">Reference to the PathfinderMap type, in which the path could be found</param>
    ///  <param name="family">If pathPattern requires family maps, this parameter should be not null</param>
    ///  <param name="guardAwarenessIntensity">If pathPattern requires criminal maps, this indicates on which intensity level the entity is</param>
    public List<Vector3Int> TryToGetPath(Vector3Int start, Vector3Int end, PathfindingPattern pathPattern, out Tuple<PathfindingMapType, int> foundInMap,
        ActiveOrganization family = null, GuardAwarenessIntensity guardAwarenessIntensity = GuardAwarenessIntensity.None)
    {
        foundInMap = null;
        // Only the end is bounds-checked; the start is taken as it is.
        if (end.x >= mGridX || end.y >= mGridY || end.x < 0 || end.y < 0)
        {
            return null;
        }

        // Patterns that need a family map give no path without a family.
        if (family == null && (pathPattern == PathfindingPattern.PassFamilyDoorsNPC ||
                               pathPattern == PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC ||
                               pathPattern == PathfindingPattern.CriminalPassFamilyDoors))
        {
            return null;
        }

        // Start and end on the same cell give an empty path, not null, so callers can tell
        // "already there" apart from "not calculated".
        if (start.x == end.x && start.y == end.y)
        {
            return new List<Vector3Int>();
        }

        Vector2Int key = GetPathKey(start, end);

        switch (pathPattern)
        {
            case PathfindingPattern.PassAllDoorsNPC:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.NPCPassAllDoors, 0);
                // The indexer throws if the map is missing; only the family patterns check for
                // that first.
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.VisitorFamily:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.Visitor, 0);
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.PassFamilyDoorsNPC:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyNormal, family.GetNumID());
                if (!pathfindersRegistry.ContainsKey(foundInMap))
                {
                    //Return empty list, since target is probably inside a structure, which is not part of the family map.
                    //In this case the AI has to use PassAllDoorsNPC
                    return new List<Vector3Int>();
                }
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.NoPassDoorsAnimal:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalDefault, 0);
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.PassAllFencesAnimal:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalAllowFences, 0);
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.CriminalPassAllDoors:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.Criminal, (int)guardAwarenessIntensity);
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.CriminalPassFamilyDoors:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyCriminal, family.GetNumID());
                // A family without a criminal map gives no path.
                if (!pathfindersRegistry.ContainsKey(foundInMap))
                {
                    return null;
                }
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.PassAllDoorsFencesAnimal:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalAllowFencesAndDoors, 0);
                return pathfindersRegistry[foundInMap].TryToGetPath(key);
            case PathfindingPattern.TryNoPassDoorsThenAllFencesAnimal:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalDefault, 0);
                List<Vector3Int> result = pathfindersRegistry[foundInMap].TryToGetPath(key);
                // Null means not cached on the first map, so the fallback map is asked next.
                // foundInMap always names the last map tried.
                if (result == null)
                {
                    foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.AnimalAllowFences, 0);
                    result = pathfindersRegistry[foundInMap].TryToGetPath(key);
                }

                return result;
            case PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.FamilyNormal, family.GetNumID());
                List<Vector3Int> familyOrNPCPath = null;
                if (pathfindersRegistry.ContainsKey(foundInMap))
                {
                    familyOrNPCPath = pathfindersRegistry[foundInMap].TryToGetPath(key);
                }

                if (familyOrNPCPath == null)
                {
                    foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.NPCPassAllDoors, 0);
                    familyOrNPCPath = pathfindersRegistry[foundInMap].TryToGetPath(key);
                }

                return familyOrNPCPath;
            case PathfindingPattern.TryPassVisitorThenPassAllDoorsNPC:
                foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.Visitor, 0);
                List<Vector3Int> visitorOrNPCPath = pathfindersRegistry[foundInMap].TryToGetPath(key);
                if (visitorOrNPCPath == null)
                {
                    foundInMap = new Tuple<PathfindingMapType, int>(PathfindingMapType.NPCPassAllDoors, 0);
                    visitorOrNPCPath = pathfindersRegistry[foundInMap].TryToGetPath(key);
                }

                return visitorOrNPCPath;
            default:
                throw new ArgumentOutOfRangeException(nameof(pathPattern), pathPattern, null);
        }
    }

    /// <summary>
    /// Checks if all paths of a set are yet out of the queue
    /// </summary>
    /// <param name="requests">the Path requests</param>
    public bool AllPathRequestsAreOutOfQueue(HashSet<FindPathRequest> requests)
    {
        foreach (FindPathRequest pathRequest in requests)
        {
            if (requestedPathsHashSet.Contains(pathRequest))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks if all paths of a set are calculated
    /// </summary>
    /// <param name="requests">the Path requests</param>
    public bool AllPathRequestsAreCalculated(HashSet<FindPathRequest> requests)
    {
        foreach (FindPathRequest pathRequest in requests)
        {
            if (!PathRequestWasCalculated(pathRequest))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Find the path in the right map
    /// </summary>
    /// <param name="start">start</param>
    /// <param name="end">end</param>
    /// <param name="pathPattern"> type of pathfinding</param>
    /// <param name="family">family that pathindfing is for, if any</param>
    /// <param name="guardAwarenessIntensity">Criminal aware of guards, or wont mind</param>
    /// <returns>the set of path requests, returns null if no new request was queued</returns>
    public HashSet<FindPathRequest> FindPath(Vector3Int start, Vector3Int end, PathfindingPattern pathPattern,
        ActiveOrganization family = null, GuardAwarenessIntensity guardAwarenessIntensity = GuardAwarenessIntensity.None)
    {
        if (end.x >= mGridX || end.y >= mGridY || end.x < 0 || end.y < 0)
        {
            return null;
        }

        // FindPath returns null for the same cell, while TryToGetPath returns an empty list.
        if (start.x == end.x && start.y == end.y)
        {
            return null;
        }

        if (family == null && (pathPattern == PathfindingPattern.PassFamilyDoorsNPC ||
                               pathPattern == PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC ||
                               pathPattern == PathfindingPattern.CriminalPassFamilyDoors))
        {
            return null;
        }

        HashSet<FindPathRequest> pathRequestSet = new HashSet<FindPathRequest>();

        //Pathfinding methods depending on pattern
        switch (pathPattern)
        {
            case PathfindingPattern.PassAllDoorsNPC:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.NPCPassAllDoors));
                break;
            case PathfindingPattern.VisitorFamily:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.Visitor));
                break;
            case PathfindingPattern.PassFamilyDoorsNPC:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.FamilyNormal, family.GetNumID()));
                break;
            case PathfindingPattern.NoPassDoorsAnimal:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.AnimalDefault));
                break;
            case PathfindingPattern.PassAllFencesAnimal:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.AnimalAllowFences));
                break;
            case PathfindingPattern.CriminalPassAllDoors:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.Criminal, (int)guardAwarenessIntensity));
                break;
            case PathfindingPattern.CriminalPassFamilyDoors:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.FamilyCriminal, family.GetNumID()));
                break;
            case PathfindingPattern.PassAllDoorsFencesAnimal:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.AnimalAllowFencesAndDoors));
                break;
            case PathfindingPattern.TryNoPassDoorsThenAllFencesAnimal:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.AnimalDefault));
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.AnimalAllowFences));
                break;
            case PathfindingPattern.TryPassFamilyThenPassAllDoorsNPC:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.FamilyNormal, family.GetNumID()));
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.NPCPassAllDoors));
                break;
            case PathfindingPattern.TryPassVisitorThenPassAllDoorsNPC:
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.Visitor));
                pathRequestSet.Add(new FindPathRequest(start, end, PathfindingMapType.NPCPassAllDoors));
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(pathPattern), pathPattern, null);
        }


        HashSet<FindPathRequest> newPathRequests = new HashSet<FindPathRequest>();

        //Adds a new path request, if the path is not calcluated and not in the queue, in order to avoid redundant path calculations
        foreach (FindPathRequest pathRequest in pathRequestSet)
        {
            if (!PathRequestWasCalculated(pathRequest))
            {
                newPathRequests.Add(pathRequest);
                requestedPathsHashSet.Add(pathRequest);

                if (pathRequest.IsAnimalType())
                {
                    pathRequestsQueueAnimals.Add(pathRequest);
                }
                else
                {
                    pathRequestsQueueNPC.Add(pathRequest);
                }
            }
        }

        //Returns the generated list for use by the entity requesting
        if (newPathRequests.Count > 0)
        {
            // Returns the whole set, including requests already cached, so the caller can check
            // the complete set.
            return pathRequestSet;
        }

        return null;
    }

    /// <summary>
    /// Reverts a given list
    /// </summary>
    /// <param name="path">Path we want to revert</param>
    /// <returns>The Reverted path</returns>
    public static List<Vector3Int> RevertPath(List<Vector3Int> path)
    {
        int i;
        List<Vector3Int> revertedPath = new List<Vector3Int>();
        for (i = path.Count - 1; i >= 0; i--)
        {
            revertedPath.Add(path[i]);
        }

        return revertedPath;
    }

    /// <summary>
    /// NEEDED FOR STUPID WORLD MANAGER C CODE AND NEW MAP GENERATION BEFORE THE SECOND MAP IN THE GAME IS GENERATED, SINCE RUNNING THE PATHFINDER MAP GENERATOR indlues DOOR TYEPS FROM MAPS THAT AREN'T GENERATED YET.
    /// </summary>
    public static byte[,] GenerateGridForWalkPath(int mGridX, int mGridY, int[,] terrainData)
    {
        mGridX = (int)Math.Pow(2, Math.Ceiling(Math.Log(mGridX, 2)));
        mGridY = (int)Math.Pow(2, Math.Ceiling(Math.Log(mGridY, 2)));

        byte[,] mGrid = new byte[mGridX, mGridY];
        var countCellsX = Math.Min(mGridX, terrainData.GetLength(0));
        var countCellsY = Math.Min(mGridY, terrainData.GetLength(1));
        for (int i = 0; i < countCellsX; i++)
        {
            for (int j = 0; j < countCellsY; j++)
            {
                TerrainTypeName type = (TerrainTypeName)terrainData[i, j];
                if (type == TerrainTypeName.Mountain || type == TerrainTypeName.Water)
                {
                    mGrid[i, j] = 8;
                }
                else
                {
                    var friction = WorldManager.GetTerrainTypeFriction(type);
                    mGrid[i, j] = friction;
                }
            }
        }

        return mGrid;
    }

    /// <summary>
    /// Finds a path on a grid generated during world generation
    /// </summary>
    /// <param name="start">Start vector</param>
    /// <param name="end">End vector</param>
    /// <param name="mGrid">Cost grid, 0 means not walkable</param>
    /// <returns>The path from start to end, or null if none was found</returns>
    public static List<Vector3Int> FindWorldGeneratedPath(Vector3Int start, Vector3Int end, byte[,] mGrid)
    {
        int gridSizeX = mGrid.GetLength(0);
        int gridSizeY = mGrid.GetLength(1);
        if (end.x >= gridSizeX || end.y >= gridSizeY || end.x < 0 || end.y < 0)
        {
            return null;
        }

        // Remembers whether the last step onto expensive terrain (cost above 5) was horizontal, so
        // a change of direction there costs more.
        int horizontal = 0;
        ushort gridYLog2 = (ushort)Math.Log(gridSizeY, 2);
        ushort gridXMinus1 = (ushort)(gridSizeX - 1);
        int location = (start.y << gridYLog2) + start.x;
        int endLocation = (end.y << gridYLog2) + end.x;
        PathFinderCalcGridNode[] calcGrid = new PathFinderCalcGridNode[gridSizeX * gridSizeY];
        // Nodes can be pushed more than once; older copies are skipped when they come out as
        // closed.
        PriorityQueue<int> openQueue = new PriorityQueue<int>(new ComparePFNodeMatrix(calcGrid));
        float newH = 0f;
        float newG = 0f;
        ushort locationX = 0;
        ushort locationY = 0;
        int newLocation = 0;
        ushort newLocationX = 0;
        ushort newLocationY = 0;
        bool found = false;

        calcGrid[location].G = 0f;
        // The start F is just the estimate constant, since it only has to be popped first.
        calcGrid[location].F = mHEstimate;
        calcGrid[location].PX = (ushort)start.x;
        calcGrid[location].PY = (ushort)start.y;
        calcGrid[location].Status = mOpenNodeValue;
        openQueue.Push(location);

        while (openQueue.Count > 0)
        {
            location = openQueue.Pop();

            //skip nodes that were already closed
            if (calcGrid[location].Status == mCloseNodeValue)
            {
                continue;
            }

            locationX = (ushort)(location & gridXMinus1);
            locationY = (ushort)(location >> gridYLog2);

            if (location == endLocation)
            {
                calcGrid[location].Status = mCloseNodeValue;
                found = true;
                break;
            }

            if (mGrid[locationX, locationY] > 5)
            {
                horizontal = locationX - calcGrid[location].PX;
            }

            //check the four direct neighbours
            for (int direction = 0; direction < 4; direction++)
            {
                // ushort wrap-around turns -1 into 65535, so the following bounds check also
                // rejects negative coordinates.
                newLocationX = (ushort)(locationX + mDirection[direction * 2]);
                newLocationY = (ushort)(locationY + mDirection[direction * 2 + 1]);
                newLocation = (newLocationY << gridYLog2) + newLocationX;

                if (newLocationX >= gridSizeX || newLocationY >= gridSizeY || mGrid[newLocationX, newLocationY] == 0)
                {
                    continue;
                }

                newG = calcGrid[location].G + mGrid[newLocationX, newLocationY];

                //penalize changes of direction on expensive terrain
                if (mGrid[locationX, locationY] > 5)
                {
                    if (newLocationX - locationX != 0 && horizontal == 0)
                    {
                        // The turn penalty is the Manhattan distance to the goal, e.g. 3 + 4 = 7
                        // extra when the goal is (3, 4) away.
                        newG += Math.Abs(newLocationX - end.x) + Math.Abs(newLocationY - end.y);
                    }

                    if (newLocationY - locationY != 0 && horizontal != 0)
                    {
                        newG += Math.Abs(newLocationX - end.x) + Math.Abs(newLocationY - end.y);
                    }
                }

                // Closed nodes can be reopened when a cheaper cost turns up.
                if ((calcGrid[newLocation].Status == mOpenNodeValue || calcGrid[newLocation].Status == mCloseNodeValue) && calcGrid[newLocation].G <= newG)
                {
                    continue;
                }

                calcGrid[newLocation].PX = locationX;
                calcGrid[newLocation].PY = locationY;
                calcGrid[newLocation].G = newG;
                // Euclidean distance times 2, e.g. an offset of (3, 4) gives 10.
                newH = mHEstimate * (float)Math.Sqrt(Math.Pow(newLocationX - end.x, 2) + Math.Pow(newLocationY - end.y, 2));
                calcGrid[newLocation].F = newG + newH;
                openQueue.Push(newLocation);
                calcGrid[newLocation].Status = mOpenNodeValue;
            }

            calcGrid[location].Status = mCloseNodeValue;
        }

        if (!found)
        {
            return null;
        }

        //walk back from the end over the parents until the start is reached
        List<Vector3Int> path = new List<Vector3Int>();
        PathFinderCalcGridNode node = calcGrid[(end.y << gridYLog2) + end.x];
        Vector3Int position = new Vector3Int(end.x, end.y, 0);
        // The start node is its own parent, which ends the walk back.
        while (position.x != node.PX || position.y != node.PY)
        {
            path.Add(position);
            int parentX = node.PX;
            int parentY = node.PY;
            node = calcGrid[(parentY << gridYLog2) + parentX];
            position.x = parentX;
            position.y = parentY;
        }

        path.Add(position);
        path = RevertPath(path);
        return path;
    }


}

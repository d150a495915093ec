/*
 * Picks candidate tiles for AI agents and returns their locationTargetable objects. Most methods
 * scan a precomputed offset list held by WorldManager, starting at a cursor stored there, wrapping
 * to the start of the list, and writing the cursor back, so later calls from any caller continue
 * through the list instead of restarting. Each kind of search has its own list and cursor, and a
 * private predicate decides whether a tile qualifies, using NPC friction or walkability,
 * reservation state, zone rules and, for execution and observation, line of sight. The zone search
 * instead draws random tiles from the zone.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TargetableUtils
{
    /// <summary>
    /// Makes at most 20 random draws from the zone and stops early once it has 5 targets; tiles are
    /// not removed after being drawn. A tile qualifies if it is on the map, has nonzero NPC
    /// friction, can be reserved and has no agent on it. An empty zone gives an empty list.
    /// </summary>
    public static List<IAITargetable> GetValidNonReservedTargetInZone(Zone closestZone)
    {
        List<IAITargetable> zoneTargets = new List<IAITargetable>();
        List<Vector3Int> zoneTiles = new List<Vector3Int>(closestZone.GetZoneTiles());
        int maxIterations = 20;

        while (zoneTiles.Count > 0 && zoneTargets.Count < 5 && maxIterations > 0)
        {
            maxIterations--;
            int randomIndex = Random.Range(0, zoneTiles.Count);
            Vector3Int tile = zoneTiles[randomIndex];
            if (WorldManager.IsWithinMapBoundaries(tile) && WorldManager.instance.mapData[tile.x, tile.y].GetNPCFriction() != 0 && WorldManager.instance.mapData[tile.x, tile.y].locationTargetable.CanReserve() && !WorldManager.instance.IsAgentAtGridPos(tile))
            {
                zoneTargets.Add(WorldManager.instance.mapData[tile.x, tile.y].locationTargetable);
            }
        }
        return zoneTargets;
    }

    /// <summary>
    /// A tile qualifies when it is on the map, has nonzero NPC friction, fails
    /// IsOrHasPlannedReservers for this agent, belongs to a zone whose behaviour is
    /// ExecutionSiteBehavior (a tile with no zone fails through ?.), and is visible from fromPos
    /// given the structure's collision mask.
    /// </summary>
    static bool IsValidLocationAsTargetExecution(Vector3Int newPos, Vector3Int fromPos, List<Vector3Int> collisionMask, AIAgent AIAgent)
    {
        if (WorldManager.IsWithinMapBoundaries(newPos) && WorldManager.instance.mapData[newPos.x, newPos.y].GetNPCFriction() != 0 && !WorldManager.instance.mapData[newPos.x, newPos.y].locationTargetable.IsOrHasPlannedReservers(AIAgent))
        {
            if (WorldManager.instance.mapData[newPos.x, newPos.y].zone?.GetZoneBehaviour() is ZoneBehaviors.ExecutionSiteBehavior)
            {
                return WorldManager.CanSeeOtherPoint(fromPos, newPos, collisionMask);
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first qualifying tile, or null. It scans from the shared cursor to the end and
    /// then from 0 up to the cursor, so each offset is looked at once per call. Finding a tile
    /// moves the cursor just past it; finding none leaves the cursor where it started.
    /// </summary>
    public static IAITargetable GetValidLocationTargetsAroundAreaExecution(Structure structure, AIAgent AIAgent)
    {
        Vector3Int structureOrigin = structure.GetPosInGrid();
        int rotation = structure.GetRotation();
        List<Vector3Int> collisionMask = structure.GetCollisionMask();
        int nextRandomListIndex = WorldManager.instance.nextRandomExecutionListOfCircleIndex;
        int i = nextRandomListIndex;
        List<Vector3Int> localList = WorldManager.instance.randomExecutionListOfCircle;

        // Determine opposite direction based on rotation
        Vector2 oppositeDirection = Vector2.zero;
        // Rotations 0, 90 and 180 map to down, right and up; any other value, 270 included, maps
        // to left.
        switch (rotation)
        {
            case 0: oppositeDirection = Vector2.down; break;
            case 90: oppositeDirection = Vector2.right; break;
            case 180: oppositeDirection = Vector2.up; break;
            default: oppositeDirection = Vector2.left; break;
        }

        while (i < localList.Count)
        {
            Vector3Int listPosition = localList[i];
            // Check if the listPosition is in the opposite direction
            if (Vector2.Dot(new Vector2(listPosition.x, listPosition.y), oppositeDirection) < 0)
            {
                i++;
                continue;
            }

            Vector3Int pos = structureOrigin + listPosition; // Convert to map position
            if (IsValidLocationAsTargetExecution(pos, structureOrigin, collisionMask, AIAgent))
            {
                i++;
                WorldManager.instance.nextRandomExecutionListOfCircleIndex = i;
                return WorldManager.instance.mapData[pos.x, pos.y].locationTargetable;
            }
            i++;
        }

        i = 0;
        while (i < nextRandomListIndex)
        {
            Vector3Int listPosition = localList[i];
            // Check if the listPosition is in the opposite direction
            if (Vector2.Dot(new Vector2(listPosition.x, listPosition.y), oppositeDirection) < 0)
            {
                i++;
                continue;
            }

            Vector3Int pos = structureOrigin + listPosition; // Convert to map position
            if (IsValidLocationAsTargetExecution(pos, structureOrigin, collisionMask, AIAgent))
            {
                i++;
                WorldManager.instance.nextRandomExecutionListOfCircleIndex = i;
                return WorldManager.instance.mapData[pos.x, pos.y].locationTargetable;
            }
            i++;
        }
        WorldManager.instance.nextRandomExecutionListOfCircleIndex = i;
        return null; // Return null if no valid target is found
    }

    /// <summary>
    /// Animals ignore zone access. Other agents are kept out of a zone that cannot be entered
    /// freely and is owned by an organization other than their own.
    /// </summary>
    static bool IsValidLocationAsTargetDefault(Vector3Int pos, AIAgent AIAgent)
    {
        if (!WorldManager.IsWithinMapBoundaries(pos))
        {
            return false;
        }

        if (!(AIAgent.AIAgentType is ActiveAnimal))
        {
            Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (zone != null)
            {
                if (!zone.GetZoneAsset().CanEnterFreely() && zone.IsOwned() && zone.GetZoneOwner().GetActiveOrganization() != AIAgent.AIAgentType.GetActiveOrganization())
                {
                    return false;
                }
            }
        }

        if (WorldManager.instance.mapData[pos.x, pos.y].IsNPCWalkable() && !WorldManager.instance.mapData[pos.x, pos.y].locationTargetable.IsOrHasPlannedReservers(AIAgent))
        {
            // && binds tighter than ||, so the tile passes when it has no structure, or when its
            // structure is a ground-layer asset whose name is not in the furniture library.
            if (WorldManager.instance.mapData[pos.x, pos.y].structure == null || !BuildManager.instance.furnitureSubAssetLibrary.ContainsKey(WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().structureName) && WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().isGroundLayer)
            {
                if (!WorldManager.instance.IsAgentAtGridPos(pos))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Collects up to 10 qualifying tiles with the same cursor-and-wrap scan. When includeAgentPos
    /// is set, it then appends the agent's own tile without checking it, so the list can hold 11
    /// entries.
    /// </summary>
    public static List<IAITargetable> GetValidLocationTargetsAroundAreaDefault(Vector3Int fromPos, AIAgent AIAgent, ref Vector3Int lastPos, bool includeAgentPos = true)
    {
        List<IAITargetable> targets = new List<IAITargetable>();
        int circleRadius = WorldManager.instance.randomWalkListOfCircleRadius; // This is largest existing memory
        // lastPos keeps the scan origin steady: while fromPos stays within circleRadius of it on
        // both axes, the old origin is reused; otherwise fromPos becomes the new origin and is
        // written back to the caller. With radius 10 and lastPos (50,50), fromPos (55,48) scans
        // around (50,50), while fromPos (61,50) moves the origin.
        if (Mathf.Abs(fromPos.x - lastPos.x) < circleRadius && Mathf.Abs(fromPos.y - lastPos.y) < circleRadius)
        {
            fromPos = lastPos; // this is to avoid recalculating for the lowest ordinal position
        }
        else
        {
            lastPos = fromPos;
        }

        int nextRandomListIndex = WorldManager.instance.nextRandomWalkListOfCircleIndex;
        int i = nextRandomListIndex;
        List<Vector3Int> localList = WorldManager.instance.randomWalkListOfCircle;

        int maxSize = 10;
        while (i < localList.Count && targets.Count < maxSize)
        {
            Vector3Int pos = fromPos + localList[i];
            if (IsValidLocationAsTargetDefault(pos, AIAgent))
            {
                targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            }

            i++;
        }

        // The wrap pass runs only if the first pass ran out of offsets before reaching 10 targets;
        // the cursor is then saved wherever the last pass stopped.
        if (targets.Count < maxSize)
        {
            i = 0;
            while (i < nextRandomListIndex && targets.Count < maxSize)
            {
                Vector3Int pos = fromPos + localList[i];
                if (IsValidLocationAsTargetDefault(pos, AIAgent))
                {
                    targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
                }

                i++;
            }
        }

        WorldManager.instance.nextRandomWalkListOfCircleIndex = i;

        if (includeAgentPos)
        {
            Vector3Int selfPos = AIAgent.GetPosInGrid();
            targets.Add(WorldManager.instance.mapData[selfPos.x, selfPos.y].locationTargetable);
        }

        return targets;
    }

    /// <summary>
    /// Fireplace variant: collects up to 20 tiles that are on the map, have nonzero NPC friction
    /// and can be reserved, using its own list and cursor; the agent's own tile is always appended
    /// without those checks.
    /// </summary>
    public static List<IAITargetable> GetValidTargetsAroundAreaFireplace(Vector3Int fromPos, AIAgent AIAgent)
    {
        List<IAITargetable> targets = new List<IAITargetable>();
        int nextRandomListIndex = WorldManager.instance.nextRandomFireplaceListOfCircleIndex;
        int i = nextRandomListIndex;
        List<Vector3Int> localList = WorldManager.instance.randomFireplaceListOfCircle;

        int maxSize = 20;
        while (i < localList.Count && targets.Count < maxSize)
        {
            Vector3Int pos = fromPos + localList[i];
            if (WorldManager.IsWithinMapBoundaries(pos))
            {
                if (WorldManager.instance.mapData[pos.x, pos.y].GetNPCFriction() != 0 && WorldManager.instance.mapData[pos.x, pos.y].locationTargetable.CanReserve())
                {
                    targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
                }
            }
            i++;
        }
        if (targets.Count < maxSize)
        {
            i = 0;
            while (i < nextRandomListIndex && targets.Count < maxSize)
            {
                Vector3Int pos = fromPos + localList[i];
                if (WorldManager.IsWithinMapBoundaries(pos))
                {
                    if (WorldManager.instance.mapData[pos.x, pos.y].GetNPCFriction() != 0 && WorldManager.instance.mapData[pos.x, pos.y].locationTargetable.CanReserve())
                    {
                        targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
                    }
                }
                i++;
            }
        }

        WorldManager.instance.nextRandomFireplaceListOfCircleIndex = i;

        Vector3Int selfPos = AIAgent.GetPosInGrid();
        targets.Add(WorldManager.instance.mapData[selfPos.x, selfPos.y].locationTargetable);

        return targets;
    }

    /// <summary>
    /// Uses the CanSeeOtherPoint overload that takes no collision mask.
    /// </summary>
    static bool IsValidLocationToLookAtTarget(Vector3Int newPos, Vector3Int fromPos)
    {
        if (WorldManager.IsWithinMapBoundaries(newPos) && WorldManager.instance.mapData[newPos.x, newPos.y].GetNPCFriction() != 0)
        {
            return WorldManager.CanSeeOtherPoint(fromPos, newPos);
        }
        return false;
    }

    /// <summary>
    /// Offsets are applied around targetPos, while sight is tested from fromPos. The cap counts
    /// offsets examined rather than targets found, so a call looks at no more than 30 offsets and
    /// may return fewer targets, or none. Example with 100 offsets and cursor 90: the first pass
    /// checks 90–99, the wrap checks 0–19, and the cursor becomes 20.
    /// </summary>
    public static List<IAITargetable> GetValidLocationTargetsAroundAreaIntelligence(Vector3Int fromPos, Vector3Int targetPos)
    {
        int nextRandomListIndex = WorldManager.instance.nextRandomIntelligenceListOfCircleIndex;

        int i = nextRandomListIndex;
        List<Vector3Int> localList = WorldManager.instance.randomIntelligenceListOfCircle;
        List<IAITargetable> targets = new List<IAITargetable>();

        int maxPosTaken = 0;
        int maxSize = 30;
        while (i < localList.Count && maxPosTaken < maxSize)
        {
            maxPosTaken++;

            Vector3Int pos = targetPos + localList[i];
            if (IsValidLocationToLookAtTarget(pos, fromPos))
            {
                targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            }

            i++;
        }

        // When the first pass has already used all 30 checks, i stays where it stopped and the
        // wrap loop does not run.
        if (maxPosTaken < maxSize) i = 0;
        while (i < nextRandomListIndex && maxPosTaken < maxSize)
        {
            maxPosTaken++;

            Vector3Int pos = targetPos + localList[i];
            if (IsValidLocationToLookAtTarget(pos, fromPos))
            {
                targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            }

            i++;
        }


        // After the wrap pass, i is where the wrap scan stopped, or where the first scan stopped
        // when the cap was reached there.
        WorldManager.instance.nextRandomIntelligenceListOfCircleIndex = i;
        return targets;
    }

    /// <summary>
    /// Same scan as GetValidLocationTargetsAroundAreaIntelligence, using the boss-around offset
    /// list and its own cursor.
    /// </summary>
    public static List<IAITargetable> GetValidLocationTargetsAroundAreaBossAround(Vector3Int fromPos, Vector3Int targetPos)
    {
        int nextRandomListIndex = WorldManager.instance.nextRandomBossAroundListOfCircleIndex;

        int i = nextRandomListIndex;
        List<Vector3Int> localList = WorldManager.instance.randomBossAroundListOfCircle;
        List<IAITargetable> targets = new List<IAITargetable>();

        int maxPosTaken = 0;
        int maxSize = 30;
        while (i < localList.Count && maxPosTaken < maxSize)
        {
            maxPosTaken++;

            Vector3Int pos = targetPos + localList[i];
            if (IsValidLocationToLookAtTarget(pos, fromPos))
            {
                targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            }

            i++;
        }

        if (maxPosTaken < maxSize) i = 0;
        while (i < nextRandomListIndex && maxPosTaken < maxSize)
        {
            maxPosTaken++;

            Vector3Int pos = targetPos + localList[i];
            if (IsValidLocationToLookAtTarget(pos, fromPos))
            {
                targets.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
            }

            i++;
        }

        WorldManager.instance.nextRandomBossAroundListOfCircleIndex = i;
        return targets;
    }
}

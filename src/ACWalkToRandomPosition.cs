/*
 * Base for the wandering activities: the edge is always offered, and execution lasts a random
 * 3000–4000 game seconds unless interrupted. Subclasses choose a centre position and call the
 * static GetValidTargetsAroundArea. It walks the world's shared list of circle offsets from a
 * shared start index, keeps tiles that pass ValidateLocationAsTarget, and stores where it stopped
 * for the next caller.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;

public abstract class ACWalkToRandomPosition : AIActivity
{
    protected Vector3Int lastPos;
    public override bool ActivityIsPenalisable => false;
    public override bool ActivityIsNotDifficultyScalable => true;
    
    public ACWalkToRandomPosition(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) 
        : base(aiAgent, sfxData, bonusEquipment, nameSuffix, ActivityLaborCategory.None) {
        weight = 4;
        lastPos = new Vector3Int(0, 0, 100);
    }

    public override string GetActivityGerund() {
        // The base class name is used for the gerund, so every subclass shows the same text.
        return LocalizationManager.GetActivityGerund(nameof(ACWalkToRandomPosition));
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
       
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: stateEffects
            , preconditions: statePreconditions, parentNode: node, weight: weight);
    }

    /// <summary>
    /// Scans from the world's shared start index to the end of the offset list, then wraps from 0
    /// up to the start, stopping at 10 valid tiles. For example, with 50 offsets and a start of 45,
    /// it checks indices 45–49, then 0 onward. The index after the last one checked is stored as
    /// the next start, so calls from all agents rotate through the list. The agent's tile is added
    /// after the cap, so up to 11 entries can be returned.
    /// </summary>
    public static List<IAITargetable> GetValidTargetsAroundArea(Vector3Int fromPos, AIAgent AIAgent, ref Vector3Int lastPos, HashSet<Zone> allowedZonesSet, bool includeAgentPos = true,  bool allowAllZones = false, bool allowNonZones = true) {

        List<IAITargetable> targets = new List<IAITargetable>();
        int startIndex = WorldManager.instance.nextRandomWalkListOfCircleIndex;
        int i = startIndex;
        List<Vector3Int> randomWalkList = WorldManager.instance.randomWalkListOfCircle;
        int maxTargets = 10;

        for (; i < randomWalkList.Count && targets.Count < maxTargets; i++) {
            Vector3Int checkPos = fromPos + randomWalkList[i];
            if (ValidateLocationAsTarget(checkPos, AIAgent, allowedZonesSet, allowAllZones, allowNonZones)) {
                targets.Add(WorldManager.instance.mapData[checkPos.x, checkPos.y].locationTargetable);
            }
        }

        if (targets.Count < maxTargets) {
            for (i = 0; i < startIndex && targets.Count < maxTargets; i++) {
                Vector3Int checkPos = fromPos + randomWalkList[i];
                if (ValidateLocationAsTarget(checkPos, AIAgent, allowedZonesSet, allowAllZones, allowNonZones)) { 
                targets.Add(WorldManager.instance.mapData[checkPos.x, checkPos.y].locationTargetable);
                }
            }
        }
        // If all 10 were found exactly at the last offset, the stored index equals the list
        // length. The next call then skips the first loop and starts from 0.
        WorldManager.instance.nextRandomWalkListOfCircleIndex = i;
        if (includeAgentPos) {
            UnityEngine.Vector3Int agentPos = AIAgent.GetPosInGrid();
            targets.Add(WorldManager.instance.mapData[agentPos.x, agentPos.y].locationTargetable);   
        }
        return targets;
    }

    /// <summary>
    /// A tile passes if it is in bounds; for an NPC, its zone is allowed or zones are unrestricted,
    /// and a zoneless tile is allowed when allowNonZones is set; it is walkable for an NPC or
    /// animal as appropriate; IsOrHasPlannedReservers is false for this agent; it has no structure,
    /// or a ground-layer structure that is not furniture; and no agent stands on it.
    /// </summary>
    private static bool ValidateLocationAsTarget(Vector3Int pos, AIAgent AIAgent, HashSet<Zone> allowedZonesSet, bool allowAllZones, bool allowNonZones) {
        if (!WorldManager.IsWithinMapBoundaries(pos)) {
            return false;
        }
        bool isNPC = AIAgent.AIAgentType is ActiveNPC;
        if (isNPC) {
            Zone zoneRef = WorldManager.instance.mapData[pos.x, pos.y].zone;
            if (!allowAllZones && zoneRef != null && !allowedZonesSet.Contains(zoneRef)) {
                return false;
            }
            if (!allowNonZones && zoneRef == null) { return false; }
        }
        
        bool sufficientWalkable = isNPC ? WorldManager.instance.mapData[pos.x, pos.y].IsNPCWalkable() : WorldManager.instance.mapData[pos.x, pos.y].IsAnimalWalkable();
        if (!sufficientWalkable) {
            return false;
        }
        if (!WorldManager.instance.mapData[pos.x, pos.y].locationTargetable.IsOrHasPlannedReservers(AIAgent)) {
            if (WorldManager.instance.mapData[pos.x, pos.y].structure == null || 
                (!BuildManager.instance.furnitureSubAssetLibrary.ContainsKey(WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().structureName)
                 && WorldManager.instance.mapData[pos.x, pos.y].structure.GetStructureAsset().isGroundLayer)) {
                if (!WorldManager.instance.IsAgentAtGridPos(pos)) {
                    return true;
                }
            }
        }

        return false;
    }
    
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) { return null; }
    
    protected override IEnumerator ExecuteActivitySteps() {
        // Only the herd walk clears the animal's failed-move-to-herd flag when it starts.
        if (AIAgent.AIAgentType is ActiveAnimal animal && this is ACWalkToRandomNearbyHerdPosition) {
            animal.ClearFailedMoveToHerdPosition();
        }
        float timePassed = 0;
        // Time is counted from game-time deltas, so the real duration follows game speed. Success
        // is set only when the duration is reached; an interruption ends the loop without success.
        float targetTime = UnityEngine.Random.Range(3000f, 4000f);
        while (!executionInterrupted) {
            timePassed += GameManager.instance.GetGameTimeSecondsDelta();
            if (timePassed >= targetTime) {
                executedSuccessfuly = true;
                break;
            }

            yield return 0;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) { return false; }
}

/*
 * Tree planting for ordinary agents, built on PlantTree's row helpers. TryCalculateContext only
 * checks whether any plantable spot exists that IsOrHasPlannedReservers does not flag for this
 * agent, so the planner can offer an edge. TryGetValidTargets then builds the ordered list of
 * spots. Both read activityChunkTargets, the per-chunk map of candidate spots kept by the base
 * class.
 */
using System.Collections.Generic;
using UnityEngine;
using StructureBehavior;
using static GOAPPlanner;

public class ACPlantTree : PlantTree
{
    public ACPlantTree(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, TreeName treeToPlant) : base(aiAgent, sfxData, bonusEquipments, treeToPlant)
    {
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        bool selected = false;

        // An empty chunk map means no tree spot passed ValidateTargetable, so no edge is offered.
        if (activityChunkTargets.Count == 0)
        {
            return null;
        }
        foreach (var validSoilsInChunk in activityChunkTargets)
        {
            for (int i = 0; i < validSoilsInChunk.Value.Count; i++)
            {
                // The cast relies on ValidateTargetable, which admits only TreeSpot structures;
                // their behavior is used as a TreeBehavior.
                TreeBehavior tb = (validSoilsInChunk.Value[i] as Structure).GetStructureBehavior() as TreeBehavior;
                if (tb.CanBePlanted() && !validSoilsInChunk.Value[i].IsOrHasPlannedReservers(AIAgent))
                {
                    selected = true;
                    break;
                }
            }
        }

        if (!selected)
        {
            return null;
        }

        // No resource flows and no preselected target are attached to this edge.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityChunkTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> validTargets = new();
        List<IAITargetable> continueLineTargets = new();
        List<IAITargetable> startNewLineTargets = new();
        List<IAITargetable> plantedTargets = new();
        foreach (var validSoilsInChunk in activityChunkTargets)
        {
            // Prioritize continuing the line
            foreach (IAITargetable soil in validSoilsInChunk.Value)
            {
                Vector3Int pos = soil.GetPosInGrid();
                TreeBehavior tb = (soil as Structure).GetStructureBehavior() as TreeBehavior;
                if (tb.CanBePlanted() && !soil.IsOrHasPlannedReservers(AIAgent))
                {
                    // With no species set, spots go straight into the result in chunk order
                    // without distance sorting, and the row buckets stay empty.
                    if (treeToPlant == TreeName.Undefined)
                    {
                        validTargets.Add(soil);
                    }
                    else if (IsContinueLineTarget(pos))
                    {
                        continueLineTargets.Add(soil);
                    }
                    else if (IsStartNeWLineTarget(pos))
                    {
                        startNewLineTargets.Add(soil);
                    }
                    else
                    {
                        plantedTargets.Add(soil);
                    }

                }
            }
        }
        // Buckets are joined by priority, and each is sorted by distance from the agent. Spots
        // beside the same species come first, then spots that can open a new row, then the rest. A
        // same-species neighbour ten tiles away still beats a row start one tile away.
        validTargets.AddRange(AIActivity.SortTargetsByDistance(continueLineTargets, AIAgent.posInGrid));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(startNewLineTargets, AIAgent.posInGrid));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(plantedTargets, AIAgent.posInGrid));
        // Null rather than an empty list signals that no spot qualifies.
        if (validTargets.Count == 0)
        {
            return null;
        }
        return validTargets;
    }

}

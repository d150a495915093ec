/*
 * Tree planting for clergy, adding two filters to the PlantTree rules. TryCalculateContext never
 * offers an edge to the organization's active bishop or to the active Minister. Agents outside the
 * Monks and Novitiate work groups may only use spots whose zone requires a profession from their
 * work group, as IsValidTreeForClergyOrder checks. TryCalculateContext needs just one qualifying
 * spot to offer an edge. TryGetValidTargets applies the work-group filter to every spot and orders
 * the survivors by row priority and distance.
 */
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;
using StructureBehavior;

public class ACPlantTreeClergy : PlantTree
{
    public ACPlantTreeClergy(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, TreeName treeToPlant) : base(aiAgent, sfxData, bonusEquipments, treeToPlant)
    {
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        bool selected = false;

        if (activityChunkTargets.Count == 0)
        {
            return null;
        }

        //Stop the bishop and arbiter from becoming a planter instead of an acolyte.
        ActiveNPC actor = (ActiveNPC)AIAgent.AIAgentType;

        if (actor.GetActiveOrganization().GetActiveBishop() == actor ||
            ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister) == actor)
        {
            return null;
        }
        else
        {
            // Monks and Novitiate skip the zone profession check and may use any plantable spot.
            bool isMonkFlowerOrKelp = (actor.GetAssignedWorkGroupName() == WorkGroupName.Monks || actor.GetAssignedWorkGroupName() == WorkGroupName.Novitiate);

            var actorWorkGroupName = actor.GetAssignedWorkGroupName();
            foreach (var validSoilsInChunk in activityChunkTargets)
            {
                for (int i = 0; i < validSoilsInChunk.Value.Count; i++)
                {
                    Structure validTreeSpot = validSoilsInChunk.Value[i] as Structure;
                    TreeBehavior tb = validTreeSpot.GetStructureBehavior() as TreeBehavior;
                    if (tb.CanBePlanted() && !validSoilsInChunk.Value[i].IsOrHasPlannedReservers(AIAgent))
                    {
                        // For other work groups, a spot whose zone lacks a matching required
                        // profession is skipped and the search goes on.
                        if (!isMonkFlowerOrKelp && !IsValidTreeForClergyOrder(validTreeSpot, actorWorkGroupName))
                            continue;
                        selected = true;
                        // This break leaves only the inner loop; later chunks are still scanned,
                        // but they cannot undo the result once it is true.
                        break;
                    }
                }
            }

            if (!selected)
            {
                return null;
            }

        }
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

        ActiveNPC actor = (ActiveNPC)AIAgent.AIAgentType;
        bool isMonkFlowerOrKelp = (actor.GetAssignedWorkGroupName() == WorkGroupName.Monks || actor.GetAssignedWorkGroupName() == WorkGroupName.Novitiate);

        var actorWorkGroupName = actor.GetAssignedWorkGroupName();

        foreach (var validSoilsInChunk in activityChunkTargets)
        {
            // Prioritize continuing the line
            foreach (IAITargetable soil in validSoilsInChunk.Value)
            {
                Vector3Int pos = soil.GetPosInGrid();
                TreeBehavior tb = (soil as Structure).GetStructureBehavior() as TreeBehavior;
                if (tb.CanBePlanted() && !soil.IsOrHasPlannedReservers(AIAgent))
                {
                    // The same work-group filter as in TryCalculateContext runs before bucketing,
                    // so rejected spots never reach any priority list.
                    if (!isMonkFlowerOrKelp && !IsValidTreeForClergyOrder(soil as Structure, actorWorkGroupName))
                        continue;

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
        // Ordering matches ACPlantTree: same-species neighbours first, then row starts, then the
        // remaining spots, each group sorted by distance.
        validTargets.AddRange(AIActivity.SortTargetsByDistance(continueLineTargets, AIAgent.posInGrid));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(startNewLineTargets, AIAgent.posInGrid));
        validTargets.AddRange(AIActivity.SortTargetsByDistance(plantedTargets, AIAgent.posInGrid));


        if (validTargets.Count == 0)
        {
            return null;
        }
        return validTargets;
    }

    /// <summary>
    /// Returns true only when the spot's zone requires at least one profession of the given work
    /// group. For example, if the work group maps to professions A and B and the zone requires B,
    /// the spot qualifies. A spot outside any zone, or in a zone requiring no profession, never
    /// qualifies.
    /// </summary>
    private bool IsValidTreeForClergyOrder(Structure tree, WorkGroupName workGroupPurpose)
    {
        Zone zone = tree.GetOwningZone();
        if (zone == null)
        {
            return false;
        }
        // Emptiness is read from the zone asset's list, while membership below is tested against
        // the zone's requiredProfessionsSet.
        if (zone.GetZoneAsset().requiredProfessions.Count == 0)
            return false;

        var professionsOfWorkGroup = NPCManager.instance.workGroupFactory.GetProfessionsForWorkGroup(workGroupPurpose);

        foreach (var profession in professionsOfWorkGroup)
        {
            if (zone.requiredProfessionsSet.Contains(profession))
                return true;
        }

        return false;
    }

}

/*
 * Lets a farmer clear sick plants from farming spots and trellises. Planning needs at least one
 * activity target whose plant behaviour reports sickness. Target search keeps only the targets
 * that are still sick, sorted by distance from the agent. Execution checks the plant once more,
 * waits the scaled execution time and removes the plant unless interrupted.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACRemoveSickCrop : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption { get => ResourceConsumeOption.Condition; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType 
    { 
        get => ResourceFlowTargetType.Agent;
    }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType 
    { 
        get => ResourceFlowTargetType.Agent;
    }

    public ACRemoveSickCrop(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : 
        base(aiAgent, sfxData, bonusEquipment) 
    {
        AddStateEffect("NPC_treatCrops", true, true);
        weight = 1;
        // Only NPCs with the farming profession qualify for this activity.
        requiredProfession = NPCProfessionName.Farming;
        requiresProfession = true;
        baseExecutionTime = 500.0f;
    }

    /// <summary>
    /// Targets are accepted by structure name, and only farming spots and trellises pass.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // HACK: Better would be to check the type of the structure in general
        bool validPlant = false;
        Structure targetStructure = targetable as Structure;
        if (targetStructure != null)
        {
            StructureName structureName = targetStructure.GetStructureAsset().structureName;
            if (structureName == StructureName.FarmingSpot || structureName == StructureName.Trellis)
            {
                validPlant = true;
            }
        }

        return validPlant;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }


        bool hasSickCrop = false;
        // The loop does not stop at the first sick crop, because only whether any target is sick
        // decides the edge.
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.PlantBehavior plantBehavior = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.PlantBehavior;
            if (plantBehavior.IsSick())
            {
                hasSickCrop = true;
            }
        }
        if (!hasSickCrop)
        {
            return null;
        }


        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargetables = new List<IAITargetable>();

        // Check whether the crops are still sick
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.PlantBehavior plantBehavior = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.PlantBehavior;
            if (plantBehavior.IsSick())
            {
                validTargetables.Add(activityTargets[i]);
            }
        }

        if (validTargetables.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(validTargetables, AIAgent.posInGrid);
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        StructureBehavior.PlantBehavior structureBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.PlantBehavior;
        // The plant may no longer be sick when the agent arrives, so execution fails early without
        // waiting.
        if (!structureBehavior.IsSick())
        {
            executedSuccessfuly = false;
            yield break;
        }
        float activityExecutionTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(activityExecutionTime, true);
        // An interrupted removal leaves the plant in place and leaves executedSuccessfuly
        // unchanged.
        if (!executionInterrupted)
        {
            structureBehavior.RemovePlant();
            executedSuccessfuly = true;
        }
    }

    /// <summary>
    /// Unlike the other activities here, this one reserves the access points of its target.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

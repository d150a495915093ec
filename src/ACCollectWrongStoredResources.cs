/*
 * Plans and carries out an NPC taking resources out of the nearest ground storage that reports
 * wrong resources. Planning scans activityTargets for the smallest squared grid distance among
 * storages where HasWrongResources is true. It then fills the agent's unblocked carrying weight
 * with that storage's free resources, in dictionary enumeration order. Execution waits a scaled
 * time and processes the reserved resources in one transaction, and this activity reserves the
 * target's access points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCollectWrongStoredResources : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override PathfindingPattern PathfindingPattern => global::PathfindingPattern.PassAllDoorsNPC;

    public ACCollectWrongStoredResources(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments): base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_wrongResourcesCollected", true, true);
        weight = 1;
        requiresProfession = false;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.CollectingResources);
    }

    /// <summary>
    /// Targets must be Structures whose behaviour is a GroundStorageBehavior.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;

        if(structure == null)
        {
            return false;
        }

        return structure.GetStructureBehavior() is StructureBehavior.GroundStorageBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        IAITargetable closestWrongContent = null;
        // Starting at int.MaxValue lets the first qualifying storage win; on equal distances the
        // earlier storage is kept.
        int previousMinSqrDist = int.MaxValue;

        foreach (IAITargetable storage in activityTargets)
        {
            Structure structure = storage as Structure;
            StructureBehavior.GroundStorageBehavior storageBehavior = structure.GetStructureBehavior() as StructureBehavior.GroundStorageBehavior;
            // Squared distance gives the same ordering as real distance without a square root.
            int sqrDist = (AIAgent.GetPosInGrid() - structure.GetPosInGrid()).sqrMagnitude;

            if (storageBehavior.HasWrongResources() && sqrDist < previousMinSqrDist)
            {
                previousMinSqrDist = sqrDist;
                closestWrongContent = storage;
            }
        }

        if(closestWrongContent == null)
        {
            return null;
        }

        List<ResourceCostTuple> takeResources = new List<ResourceCostTuple>();
        int unblockedCapacity = AIAgent.GetInventory().GetUnblockedCapacity();

        foreach (KeyValuePair<ResourceName, Resource> resource in closestWrongContent.GetInventory().GetExistingResourceContent())
        {
            int availableAmount = resource.Value.GetFreeAmount();
            // Units are capped by the remaining carrying weight. Example: capacity 12, unit weight
            // 5, 4 free gives min(2, 4) = 2 units, leaving 2 capacity.
            int amount = Mathf.Min(unblockedCapacity / resource.Value.GetWeightPerUnit(), availableAmount);

            // Resources that no longer fit are skipped, but lighter ones enumerated later can
            // still be added.
            if (amount > 0)
            {
                takeResources.Add(new ResourceCostTuple(resource.Key, amount));
                unblockedCapacity -= amount * resource.Value.GetWeightPerUnit();
            }
        }

        // Returns null when not even one unit of anything fits.
        if(takeResources.Count == 0)
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(
                this, closestWrongContent, takeResources, takeResources, this.stateEffects, this.statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        // Returns null when the plan step has no consume target.
        if (AIAgent.CAPlanStep.consumeTarget == null || AIAgent.CAPlanStep.consumeTargetID.Equals(null))
        {
            return null;
        }

        List<IAITargetable> result = new List<IAITargetable>();
        result.Add((IAITargetable)AIAgent.CAPlanStep.consumeTarget);
        return result;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, false, null, true);

        if (!IsExecutionInterrupted())
        {
            Dictionary<ResourceName, int> reservedResource = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(reservedResource);
        }
    }

    /// <summary>
    /// Unlike trash collection, this activity reserves the storage's access points.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> result = new List<ResourceCostTuple>();

        foreach (KeyValuePair<ResourceName, int> consumptionEntry in AIAgent.CAPlanStep.consumption)
        {
            result.Add(new ResourceCostTuple(consumptionEntry.Key, consumptionEntry.Value));
        }

        return result;
    }
}

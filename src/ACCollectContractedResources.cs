/*
 * Base GOAP activity in which an agent collects resources reserved for it under the contracts of
 * its current plan step. The contracts drive the whole activity: their targets become the
 * candidate targets, sorted by distance from the agent, and the execution cost at a target is that
 * contract ticket's reserved amounts. Execution opens a storage structure if it has an open state,
 * waits the computed time, processes the agent's reserved resources unless interrupted, and then
 * closes the structure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ACCollectContractedResources : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public ACCollectContractedResources(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        weight = 1000;
        requiresProfession = false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.CollectingResources);
    }

    /// <summary>
    /// Starts from the inventory's unblocked capacity and subtracts the weight of everything this
    /// node's resource flow wants produced. It then walks parent edges up to the root, subtracting
    /// the consumption weight of edges run by this same activity instance. Example: capacity 50,
    /// node wants 3 wood at weight 5, leaving 35; one ancestor edge of this activity consuming 2
    /// stone at weight 10 leaves 15. The result can go negative.
    /// </summary>
    protected int GetRemainingCarryWeight(GOAPPlanner.GOAPNode node)
    {
        var remainingCarryWeight = AIAgent.GetInventory().GetUnblockedCapacity();
        foreach (var kv in node.GetResourceFlow())
        {
            var goalProduction = kv.Value.goalProduction;
            remainingCarryWeight -= goalProduction * EconomyManager.instance.GetResourceWeight(kv.Key);
        }
        var parentEdge = node.parentEdge;
        while (parentEdge != null)
        {
            // Reference comparison, so edges of other instances, even of the same class, are not
            // counted.
            if (parentEdge.activity == this)
            {
                foreach (var cost in parentEdge.consumption)
                {
                    var amount = cost.second;
                    remainingCarryWeight -= amount * EconomyManager.instance.GetResourceWeight(cost.first);
                }
            }
            parentEdge = parentEdge.parentNode.parentEdge;
        }
        return remainingCarryWeight;
    }


    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Returns null, not an empty list, when the plan step holds no contracts. Otherwise it returns
    /// one target per contract, nearest to the agent's grid position first.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        _ = AIAgent.AIAgentType;
        var contracts = AIAgent.CAPlanStep.contracts;
        if (contracts.Count == 0)
        {
            return null;
        }
        var targets = new List<IAITargetable>();
        foreach (var kv in contracts)
        {
            targets.Add(kv.Value.target);
        }

        return SortTargetsByDistance(targets, AIAgent.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var structure = activityExecutionTarget as Structure;
        StructureBehavior.StandardStorageBehavior stBehavior = null;
        if (structure != null)
        {
            stBehavior = structure.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            // Only storage behaviors that report an open state are opened, and the same check
            // gates the matching Close below.
            if (stBehavior != null && stBehavior.HasOpenState())
            {
                stBehavior.Open();
            }
        }
        var time = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(time, false, null, true);
        // The transaction runs only after an uninterrupted wait. On interruption
        // executedSuccessfuly keeps whatever value it already had.
        if (!IsExecutionInterrupted())
        {
            var reservedResources = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(reservedResources);
        }

        // Runs whether or not the wait was interrupted, so storage opened above is closed again
        // after the wait.
        if (stBehavior != null && stBehavior.HasOpenState())
        {
            stBehavior.Close();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// The cost at a target is the full reserved amount in that target's contract ticket, one tuple
    /// per reserved resource.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        var contract = AIAgent.CAPlanStep.contracts[target];
        var cost = new List<ResourceCostTuple>();
        foreach (var resource in contract.ticket.reservedResources)
        {
            cost.Add(new ResourceCostTuple(resource.Key, resource.Value));
        }
        return cost;
    }
}

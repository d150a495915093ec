/*
 * Has a brewer spend timed work at a filtering tub whose filtering step is done, then call
 * TransferBeer on that tub. Planning offers an edge aimed at the agent itself, with no resource
 * flow, once any candidate tub reports IsFilteringStepDone. Target search returns all such tubs
 * nearest first. Execution re-checks the chosen tub and acts on it only if the wait was not
 * interrupted.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Debuffs;

public class ACFillBarrelWithBeer : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption { get => ResourceConsumeOption.Condition; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }

    public ACFillBarrelWithBeer(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, int weight) : base(aiAgent, sfxData, bonusEquipment)
    {
        // No recipe is loaded here, which is why the planner edge passes null for consumption and
        // production.
        AddStateEffect("NPC_finishBrewing" + ResourceName.BeerBarrel.ToString(), true);
        this.weight = weight;
        this.requiresProfession = true;
        // Only agents with the Brewing profession qualify.
        this.requiredProfession = NPCProfessionName.Brewing;
        // 540 is the unscaled duration; ExecuteActivitySteps passes it through CalculateTargetTime
        // before waiting.
        this.baseExecutionTime = 540f; //9min
    }

    /// <summary>
    /// Same tub-only filter as the other filtering-tub activities: a non-Structure or
    /// non-FilteringTub target is rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        var isValid = false;
        var structure = targetable as Structure;

        if (structure != null && structure.GetStructureAsset().structureName == StructureName.FilteringTub)
        {
            isValid = true;
        }

        return isValid;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (this.activityTargets.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            // The edge's target is the agent, not the matching tub, so the tub itself is chosen
            // only through TryGetValidTargets; one tub whose filtering step is done is enough.
            if ((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior is var structureBehavior && structureBehavior.IsFilteringStepDone())
            {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) => null;

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (this.activityTargets.Count == 0)
        {
            return null;
        }

        // Collects every tub whose filtering step is done and returns them nearest first, or null
        // when none qualify.
        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            if ((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior is var structureBehavior && structureBehavior.IsFilteringStepDone())
            {
                validTargets.Add(activityTargets[i]);
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(validTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var targetNPC = (ActiveNPC)AIAgent.AIAgentType;

        var structure = activityExecutionTarget as Structure;
        var structureBehavior = structure.GetStructureBehavior() as StructureBehavior.FilteringTubBehavior;
        // Re-checked because the tub may have moved on since planning; if it is not ready, the
        // coroutine stops without marking success.
        if (!structureBehavior.IsFilteringStepDone())
        {
            yield break;
        }

        var targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime, false, null, true);


        // Success depends only on the wait finishing; any outcome of TransferBeer is not checked
        // here.
        if (!executionInterrupted)
        {
            structureBehavior.TransferBeer();
            executedSuccessfuly = true;
        }
    }

    /// <summary>
    /// Access points are reserved for any target.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target) => true;
}

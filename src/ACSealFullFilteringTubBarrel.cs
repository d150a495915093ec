/*
 * Has a brewer seal a filtering tub that reports CanBeSealed, spending a long timed task before
 * calling Seal on it. Planning offers an agent-targeted edge with no resource flow as soon as one
 * candidate tub can be sealed. Target search returns every sealable tub nearest first. Execution
 * checks the chosen tub again and stops early if it can no longer be sealed.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Debuffs;

public class ACSealFullFilteringTubBarrel : AIActivity
{

    public override ResourceConsumeOption ActivityResourceConsumeOption { get => ResourceConsumeOption.Condition; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }

    public ACSealFullFilteringTubBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, int weight) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_finishBrewing" + ResourceName.BeerBarrel.ToString(), true);
        this.weight = weight;
        this.requiresProfession = true;
        // Sealing is limited to agents with the Brewing profession.
        this.requiredProfession = NPCProfessionName.Brewing;
        // 1800 is the unscaled duration; CalculateTargetTime adjusts it before the wait.
        this.baseExecutionTime = 1800f; //30min
    }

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
            // Tubs that cannot be sealed are skipped; the first one that can be sealed yields the
            // edge.
            if (!((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior).CanBeSealed())
            {
                continue;
            }

            // The edge targets the agent with null resources, since no recipe is loaded in this
            // class.
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight);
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

        // Gathers every sealable tub, nearest first, and returns null rather than an empty list
        // when there are none.
        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            if (!((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior).CanBeSealed())
            {
                continue;
            }

            validTargets.Add(activityTargets[i]);
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(validTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var targetNpc = (ActiveNPC)AIAgent.AIAgentType;

        var structure = activityExecutionTarget as Structure;
        var structureBehavior = structure.GetStructureBehavior() as StructureBehavior.FilteringTubBehavior;
        // Sealability is checked again at execution time, since the tub may have changed after
        // planning; failing the check ends the coroutine without success.
        if (!structureBehavior.CanBeSealed())
        {
            yield break;
        }

        var targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime, false, null, true);

        // Seal runs and success is set only when the wait finishes uninterrupted.
        if (!executionInterrupted)
        {
            structureBehavior.Seal();
            executedSuccessfuly = true;
        }
    }

    /// <summary>
    /// Access points are reserved for any target.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target) => true;
}

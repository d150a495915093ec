/*
 * Runs an agent activity that picks sick DaffodilPot or LilliePot structures and removes their
 * plant after a fixed timed wait. TryCalculateContext offers a planner edge as soon as any target
 * is sick. TryGetValidTargets then lists the sick targets nearest-first, and ExecuteActivitySteps
 * acts on the chosen activityExecutionTarget. All three cast each target to Structure and its
 * behavior to DecorativePlantBehavior, so they rely on the targets being the pot structures that
 * ValidateTargetable accepts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACRemoveSickDecorativePlant : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption { get => ResourceConsumeOption.Condition; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACRemoveSickDecorativePlant(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // The state effect the planner can reach through this activity; weight 2 goes into every
        // edge this activity returns.
        AddStateEffect("NPC_RemoveSickDecorativePlant", true);
        this.weight = 2;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Only a Structure whose asset is DaffodilPot or LilliePot qualifies; every other
        // targetable, structure or not, is rejected.
        if (targetable is Structure structure)
        {
            if (structure.GetStructureAsset().structureName == StructureName.DaffodilPot || structure.GetStructureAsset().structureName == StructureName.LilliePot)
            {
                return true;
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Without candidates no edge is offered. The loop returns one generic edge for the first
        // sick target without binding it; the concrete pot is chosen later by TryGetValidTargets.
        if (activityTargets.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.DecorativePlantBehavior decorativePlantBehavior = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.DecorativePlantBehavior;

            if (decorativePlantBehavior.IsSick())
            {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, null, null, null);
            }
        }

        return null;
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

        List<IAITargetable> validTargets = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.DecorativePlantBehavior decorativePlantBehavior = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.DecorativePlantBehavior;

            if (decorativePlantBehavior.IsSick())
            {
                validTargets.Add(activityTargets[i]);
            }
        }

        // Null rather than an empty list signals that there is no usable target, matching the
        // empty-input case above.
        if (validTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargetsSorted = AIActivity.SortTargetsByDistance(validTargets, this.AIAgent.posInGrid);

        return validTargetsSorted;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.DecorativePlantBehavior decorativePlantBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.DecorativePlantBehavior;

        // A fixed wait of 1000, not derived from a recipe as in the other removal activities.
        float targetTime = 1000;

        yield return ExecuteForTime(targetTime);

        // An interrupted wait leaves the plant in place and does not set executedSuccessfuly here.
        if (!executionInterrupted)
        {
            decorativePlantBehavior.RemovePlant();

            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

/*
 * Makes an agent collect water using the CollectWater recipe from the economy library. Wells are
 * the accepted targets. The planner edge has no fixed target, and the target list is every
 * candidate sorted by distance. Execution switches a well on for the timed wait, or takes one
 * level from a cooling casket when the target is not a well.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACGetWater : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACGetWater(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // Reads the CollectWater entry from the recipe library by key.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CollectWater"]);
        weight = 2;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool isSuitableTarget = false;

        Structure structure = targetable as Structure;
        if (structure != null)
        {
            if (structure.GetStructureAsset().structureName == StructureName.Well)
                isSuitableTarget = true;
        }

        return isSuitableTarget;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // activityTargets now refers to the same list object as allTargets, not a copy. When that
        // list is empty, no edge is made.
        activityTargets = allTargets;
        if (activityTargets.Count == 0)
            return null;

        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> targets = allTargets;
        if (targets.Count == 0)
            return null;

        // Sorted nearest first, so the closest source comes first.
        targets = AIActivity.SortTargetsByDistance(targets, AIAgent.GetPosInGrid());
        return targets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.WellBehavior wellBehavior = null;
        StructureBehavior.CoolingCasketBehavior barrelBehavior = null;
        // Any target whose structure name is not Well is treated as a cooling casket. If its
        // behaviour is some other type, barrelBehavior stays null and the level step is skipped.
        if ((activityExecutionTarget as Structure).GetStructureAsset().structureName == StructureName.Well)
        {
            wellBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.WellBehavior;
            wellBehavior.Toggle(true);
        }
        else
        {
            barrelBehavior = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.CoolingCasketBehavior;
        }

        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
            // A casket counts as success only if one level could be removed from it.
            if (barrelBehavior != null && !barrelBehavior.RemoveLevel(1))
                executedSuccessfuly = false;
        }
        else
        {
            // Elapsed time is reset only when the wait was interrupted.
            ResetTimePassed();
        }

        // Runs on both paths, so the well is switched off after every attempt.
        if (wellBehavior != null)
            wellBehavior.Toggle(false);
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

/*
 * Has an agent load wort into a filtering tub by waiting out the base time and then calling
 * FillWithWort on it. Unlike the other tub activities, planning offers an edge even when no tub is
 * ready. Without a prepared tub, it adds an NPC_prepareFilteringTub precondition, so the planner
 * must first reach that state through some other action. Target search keeps only prepared tubs,
 * nearest first.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Debuffs;

public class ACPutWortInFilteringTub : AIActivity
{

    public override ResourceConsumeOption ActivityResourceConsumeOption { get => ResourceConsumeOption.Condition; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }

    public ACPutWortInFilteringTub(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, int weight) : base(aiAgent, sfxData, bonusEquipment)
    {
        // The LoadFilteringTub recipe is loaded, but the planner edges below still pass null for
        // consumption and production.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["LoadFilteringTub"]);
        AddStateEffect("NPC_finishBrewing" + ResourceName.BeerBarrel.ToString(), true);
        // requiresProfession is left at its base value here, unlike in the fill and seal
        // activities.
        this.weight = weight;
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
            if ((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior is var structureBehavior && structureBehavior.IsPrepared())
            {
                // A prepared tub lets the edge use the shared preconditions unchanged; the edge's
                // target is the agent, not the tub.
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }

        // The list is copied so the extra precondition does not leak into statePreconditions,
        // which the edge above and later planning calls reuse.
        var newPreconditions = this.DeepCopyPreconditions();
        newPreconditions.Add(new Tuple<string, bool>("NPC_prepareFilteringTub", true));
        // Reached whenever there are candidate tubs but none is prepared; the empty-list case has
        // already returned null.
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, newPreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) => null;

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (this.activityTargets.Count == 0)
        {
            return null;
        }

        // Only prepared tubs qualify; they are sorted nearest first, or null is returned if there
        // are none.
        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            if ((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior is var structureBehavior && structureBehavior.IsPrepared())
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
        var structure = activityExecutionTarget as Structure;
        var structureBehavior = structure.GetStructureBehavior() as StructureBehavior.FilteringTubBehavior;

        // Uses baseExecutionTime without scaling and passes true as the second argument, where the
        // other tub activities pass a scaled time and false.
        yield return ExecuteForTime(baseExecutionTime, true, null, true);

        // Filling the tub and marking success both depend only on the wait not being interrupted.
        if (!executionInterrupted)
        {
            structureBehavior.FillWithWort();
            executedSuccessfuly = true;
        }
    }

    /// <summary>
    /// Access points are reserved for any target.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target) => true;
}

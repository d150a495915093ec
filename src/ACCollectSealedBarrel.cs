/*
 * Lets an agent take a finished beer barrel out of a sealed filtering tub. Targets are narrowed to
 * filtering-tub structures, and the planner gets an edge only while some tub reports IsSealed.
 * Execution re-checks that tub, waits out the timed work, grants the recipe's production to the
 * agent and then clears the tub. The fill, load and seal activities set the same effect key, so
 * any of them can answer that goal.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Debuffs;

public class ACCollectSealedBarrel : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption { get => ResourceConsumeOption.Condition; }
    /// <summary>
    /// Consumption flows from a target other than the agent, while production lands on the agent.
    /// </summary>
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get => ResourceFlowTargetType.Other; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }

    public ACCollectSealedBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, int weight) : base(aiAgent, sfxData, bonusEquipment)
    {
        // Of the four tub activities, only this one and the wort-loading one load a recipe; here
        // the planner edge and ProcessProduction both pass transaction data rather than null.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CollectBeerBarrel"]);
        // The goal key is NPC_finishBrewing joined to the BeerBarrel enum name, the same key the
        // other three tub activities set.
        AddStateEffect("NPC_finishBrewing" + ResourceName.BeerBarrel.ToString(), true);
        this.weight = weight;
        // Any agent may collect; unlike filling and sealing, no Brewing profession is required.
        this.requiresProfession = false;
    }

    /// <summary>
    /// Accepts only Structure targets whose asset is a FilteringTub; a null or non-Structure
    /// targetable fails the cast and is rejected.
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
        // With no candidate tubs there is no edge, so the planner cannot route through this
        // activity.
        if (this.activityTargets.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            // Returns on the first sealed tub in list order and names it as the edge's target,
            // along with the recipe's consumption and production; later tubs are not examined.
            if ((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior is var structureBehavior && structureBehavior.IsSealed())
            {
                return new GOAPPlanner.GOAPEdge(this, activityTargets[i], transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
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

        // Unlike the planning check, this gathers every sealed tub and orders them by distance
        // from the agent's grid cell; an empty result is reported as null rather than as an empty
        // list.
        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < this.activityTargets.Count; i++)
        {
            if ((activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior is var structureBehavior && structureBehavior.IsSealed())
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
        // The tub may have been collected or changed since planning, so the seal is checked again,
        // and the run ends without success if it no longer holds.
        var structure = activityExecutionTarget as Structure;
        var structureBehavior = structure.GetStructureBehavior() as StructureBehavior.FilteringTubBehavior;
        if (!structureBehavior.IsSealed())
        {
            yield break;
        }

        // The base time is scaled through CalculateTargetTime; baseExecutionTime is not set in
        // this class.
        var targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime, false, null, true);

        if (!executionInterrupted)
        {
            // The tub is cleared only once production is granted, and both happen only on an
            // uninterrupted run.
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            if (executedSuccessfuly)
                structureBehavior.Clear();
        }
    }

    /// <summary>
    /// Every target reserves its access points while this runs, whatever the tub's state.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target) => true;
}

/*
 * Has an NPC prepare an empty filtering tub using the PrepareFilteringTub recipe.
 * ValidateTargetable admits only FilteringTub structures. Planning and target listing both narrow
 * those to tubs whose behavior reports IsEmpty. Execution works for the base execution time and
 * calls Prepare on the tub only if it was not interrupted.
 */
using Debuffs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;

public class ACPrepareFilteringTub : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public ACPrepareFilteringTub(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, int weight) : base(aiAgent, sfxData, bonusEquipment)
    {
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["PrepareFilteringTub"]);

        AddStateEffect("NPC_prepareFilteringTub");

        // The weight comes from the caller and is passed into the planner edge.
        this.weight = weight;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool possibleTarget = false;
        Structure str = targetable as Structure;
        if (str != null && str.GetStructureAsset().structureName == StructureName.FilteringTub)
        {
            possibleTarget = true;
        }
        return possibleTarget;
    }

    /// <summary>
    /// Considers only empty tubs. expectedCost starts as a copy of the recipe consumption, so
    /// TryGetBestTargetByInventory can adjust it by reference without touching the shared
    /// transaction.
    /// </summary>
    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> possibleTargets = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            // The casts rely on ValidateTargetable having admitted only FilteringTub structures.
            StructureBehavior.FilteringTubBehavior tub = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior;
            if (tub.IsEmpty())
            {
                possibleTargets.Add(activityTargets[i]);
            }
        }

        List<ResourceCostTuple> expectedCost = DeepCopyConsumption();
        IAITargetable chosenTarget = TryGetBestTargetByInventory(possibleTargets, ref expectedCost, node);

        if (chosenTarget != null)
        {
            return new GOAPEdge(this, chosenTarget, expectedCost, transaction.production, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    /// <summary>
    /// Returns null rather than an empty list when there are no targets or no empty tub. Otherwise
    /// it returns the empty tubs sorted by distance from the agent.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> possibleTargets = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.FilteringTubBehavior tub = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.FilteringTubBehavior;
            if (tub.IsEmpty())
            {
                possibleTargets.Add(activityTargets[i]);
            }
        }

        if(possibleTargets.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(possibleTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure tubStr = activityExecutionTarget as Structure;
        StructureBehavior.FilteringTubBehavior tub = tubStr.GetStructureBehavior() as StructureBehavior.FilteringTubBehavior;

        // Prepare runs only after the full execution time, so an interrupted session leaves the
        // tub unchanged by this method.
        yield return ExecuteForTime(baseExecutionTime);
        if (!executionInterrupted)
        {
            tub.Prepare();
            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

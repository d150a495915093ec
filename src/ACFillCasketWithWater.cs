/*
 * Plans and runs an NPC step that fills an empty cooling casket with water. The constructor loads
 * the LoadCoolingCasket recipe and sets the NPC_fillCasketWithWater state effect.
 * TryCalculateContext picks the nearest casket at fill level 0 that is not flagged as reserved,
 * and TryGetValidTargets returns every such casket sorted by distance. ExecuteActivitySteps waits
 * a fixed time and then adds three levels to the chosen casket.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StructureBehavior;

public class ACFillCasketWithWater : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption
    {
        get
        {
            return ResourceConsumeOption.Condition;
        }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Agent;
        }
    }

    public override ResourceFlowTargetType ProductionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Agent;
        }
    }
    public ACFillCasketWithWater(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // The recipe is fetched from the economy library by its key when the activity is
        // constructed.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["LoadCoolingCasket"]);
        AddStateEffect("NPC_fillCasketWithWater", true, true);
        weight = 2;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool res = false;
        Structure structure = targetable as Structure;
        // Only the structure name is checked; the planning methods then rely on that name implying
        // a CoolingCasketBehavior.
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.CoolingCasket)
        {
            res = true;
        }
        return res;
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        // Replaces activityTargets with the distance-sorted result, so the field stays in
        // nearest-first order after this call.
        activityTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        Structure foundStructure = null;
        for(int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = (Structure)activityTargets[i];
            StructureBehavior.CoolingCasketBehavior casket = structure.GetStructureBehavior() as StructureBehavior.CoolingCasketBehavior;
            // Only a completely empty casket (level 0) qualifies, and the first match in
            // nearest-first order wins.
            if (casket.GetFillLevel() == 0 && !structure.IsOrHasPlannedReservers(AIAgent))
            {
                foundStructure = activityTargets[i] as Structure;
                break;
            }
        }
        if(foundStructure == null)
        {
            return null;
        }
        else
        {
            // The edge carries no consumption or production; the casket is its target.
            return new GOAPPlanner.GOAPEdge(
            this,
            foundStructure,
            null,
            null,
            stateEffects,
            statePreconditions,
            node,
            weight);
        }
    }
    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List < IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            Structure structure = (Structure)activityTargets[i];
            StructureBehavior.CoolingCasketBehavior casket = structure.GetStructureBehavior() as StructureBehavior.CoolingCasketBehavior;
            // Same two conditions as TryCalculateContext, applied to every target instead of
            // stopping at the first.
            if (!structure.IsOrHasPlannedReservers(AIAgent) && casket.GetFillLevel() == 0)
            {
                validTargets.Add(activityTargets[i]);
            }
        }
        if (validTargets.Count == 0)
        {
            return null;
        }

        return (SortTargetsByDistance(validTargets, AIAgent.posInGrid));

    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        float time = 600; //How long it takes to fill the casket

        // The wait uses the fixed value directly rather than
        // CalculateTargetTime(baseExecutionTime).
        yield return ExecuteForTime(time);

        if (!executionInterrupted)
        {
            StructureBehavior.CoolingCasketBehavior casket = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.CoolingCasketBehavior;
            // A completed fill raises the casket by 3 levels; the fill level is not re-checked
            // after the wait.
            casket.AddLevel(3);
            executedSuccessfuly = true;
        } else
        {
            // On interruption ResetTimePassed is called and executedSuccessfuly is left unchanged.
            ResetTimePassed();
        }

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

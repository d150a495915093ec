/*
 * Lets an AI agent gather eggs from chicken beds, using the "CollectEggs" production recipe as its
 * transaction. The planner calls TryCalculateContext, which multiplies the recipe transaction up
 * to the eggs still free across all beds. TryGetValidTargets then offers the beds holding an
 * unreserved egg, nearest first. ExecuteActivitySteps waits out the work time on the chosen bed,
 * harvests it and hands the eggs to the agent's production. Each step that reads a bed casts the
 * target straight to an EggBedBehavior, so any target that is not a chicken bed would raise a null
 * reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCollectEggs : AIActivity
{
    /// <summary>
    /// Resource looked up in the planner node's resource flow; the constructor sets it to Egg.
    /// </summary>
    private ResourceName resourceName;
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public ACCollectEggs(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
       : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {


        AddStateEffect("NPC_eggsCollected", true);

        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CollectEggs"]);

        resourceName = ResourceName.Egg;
        // Cost of one recipe iteration; TryCalculateContext multiplies it by the number of
        // iterations the edge covers.
        weight = 10;
        requiresProfession = false;

    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(ResourceName.Egg);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool ret = false;
        Structure structure = targetable as Structure;
        // Only structures whose asset is a ChickenBed qualify; any other targetable, including one
        // that is not a Structure, is rejected.
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.ChickenBed)
            ret = true;
        return ret;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // With no known beds there is nothing to plan against, so no edge is offered.
        if (activityTargets.Count == 0)
            return null;

        Dictionary<ResourceName, int> production = new Dictionary<ResourceName, int>();
        // The node's maximum Egg demand is the production cap for the multiplied transaction; when
        // the node has no Egg flow the dictionary stays empty.
        if (node.HasResourceInResourceFlow(resourceName))
        {
            production.Add(resourceName, node.GetResourceFlow()[resourceName].GetMaximumDemand());
        }

        int collectedAmount = 0;
        // Sums fertilized, unreserved eggs only from beds that no other NPC has reserved.
        foreach (IAITargetable targetable in activityTargets)
        {
            StructureBehavior.EggBedBehavior chickenBed = (targetable as Structure).GetStructureBehavior() as StructureBehavior.EggBedBehavior;
            if (!chickenBed.HasOtherNPCReserver(AIAgent))
                collectedAmount += chickenBed.GetNumFertilizedAndNonReservedEggs();
        }

        // Zero free eggs means no edge at all, rather than an edge with an empty transaction.
        if (collectedAmount == 0)
            return null;

        // The out multiple also scales the cost: weight 10 with a multiple of 3 gives an edge of
        // weight 30.
        ActivityTransaction transactionIteration = ActivityTransaction.GetMultipliedTransactionToDemand(transaction, production, collectedAmount, out int weightMultiple);
        int iterationWeight = weight * weightMultiple;

        return new GOAPPlanner.GOAPEdge(this, AIAgent, transactionIteration.consumption, transactionIteration.production, stateEffects, statePreconditions, node, iterationWeight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> availableTargets = new List<IAITargetable>();
        foreach (IAITargetable targetable in activityTargets)
        {
            StructureBehavior.EggBedBehavior chickenBed = (targetable as Structure).GetStructureBehavior() as StructureBehavior.EggBedBehavior;
            // A bed qualifies only if it still has an unreserved egg and no other NPC holds it.
            if (chickenBed.HasNonReservedEgg() && !chickenBed.HasOtherNPCReserver(AIAgent))
                availableTargets.Add(targetable);
        }

        if (availableTargets.Count == 0)
            return null;

        return SortTargetsByDistance(availableTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.EggBedBehavior targetedChickenBed = (activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.EggBedBehavior;
        // A bed emptied since planning ends the activity at once, and this still counts as a
        // success.
        if (!targetedChickenBed.HasNonReservedEgg())
        {
            executedSuccessfuly = true;
            yield break;
        }

        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime, true);

        if (!executionInterrupted)
        {
            // Harvesting happens only when the wait was not interrupted; TryHarvestEggs returns
            // the number taken, and zero produces nothing.
            int collectedAmount = targetedChickenBed.TryHarvestEggs();

            if (collectedAmount > 0)
            {
                List<ResourceCostTuple> resources = new List<ResourceCostTuple>();
                resources.Add(new ResourceCostTuple(ResourceName.Egg, collectedAmount));

                AIAgent.ProcessProduction(resources, activityExecutionTarget);
            }

            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

/*
 * Plans and runs an NPC step that adds a configured resource to a brewing station of one
 * configured structure type, but only to a station that already holds content and still accepts
 * more. The constructor loads the recipe's transaction and sets the NPC_finishBrewing state effect
 * keyed by that resource. TryCalculateContext builds a GOAP edge straight to the nearest
 * qualifying station, and TryGetValidTargets returns all qualifying stations sorted by distance.
 * Both use one filter: not empty, CanBeFilled, and not flagged by IsOrHasPlannedReservers.
 * ExecuteActivitySteps waits, re-checks the station and then calls Fill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StructureBehavior;

public class ACContinueFillBrewingBarrel : AIActivity
{
    /// <summary>
    /// Resource passed to Fill on success; it also forms the activity name suffix and the state
    /// effect key.
    /// </summary>
    private ResourceName brewingStationContentFillResource;
    private StructureName structureName;
    /// <summary>
    /// Amount handed to BrewingStationBehavior.Fill together with the resource.
    /// </summary>
    private int fillAmount;
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption
    {
        get
        {
            return AIActivity.ResourceConsumeOption.Condition;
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
    public ACContinueFillBrewingBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ResourceName brewingStationContentFillResource, ProductionRecipe recipe, int fillAmount, StructureName structureName, int weight, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(aiAgent, sfxData, bonusEquipment, brewingStationContentFillResource.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.brewingStationContentFillResource = brewingStationContentFillResource;
        this.fillAmount = fillAmount;

        // Loads the recipe into transaction, whose consumption and production later feed the GOAP
        // edge and GetExecutionCost.
        ProcessRecipe(recipe);

        AddStateEffect("NPC_finishBrewing" + brewingStationContentFillResource.ToString(), true, true);

        this.weight = weight;
        this.requiredProfession = requiredProfession;
        // requiresProfession is true whenever requiredProfession's underlying value is nonzero.
        requiresProfession = requiredProfession != 0;
        this.structureName = structureName;

    }

    public override string GetActivityGerund()
    {
        // Reuses the gerund key of the plain brewing-barrel fill activity, so both show the same
        // label.
        return LocalizationManager.GetActivityGerund("ACFillBrewingBarrel");
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool res = false;
        Structure structure = targetable as Structure;
        // Both the structure name and the behavior type must match; a structure with the right
        // name but another behavior is rejected.
        if(structure != null && structure.GetStructureAsset().structureName == structureName)
        {
            if(structure.GetStructureBehavior() is StructureBehavior.BrewingStationBehavior)
            {
                res = true;
            }
        }
        return res;
    }
    override protected GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.BrewingStationBehavior brewingStation = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            // A station qualifies only if it already has content and CanBeFilled; the cast assumes
            // every target passed ValidateTargetable.
            if (!brewingStation.IsEmpty() && brewingStation.CanBeFilled() && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
            {
                validTargets.Add(activityTargets[i]);
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        // The nearest qualifying station becomes the edge target, and the recipe's consumption and
        // production become the edge's resource flow.
        var sortedTargets = SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
        return new GOAPPlanner.GOAPEdge(
            this,
            sortedTargets[0],
            transaction.consumption,
            transaction.production,
            stateEffects,
            statePreconditions,
            node,
            weight);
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
            StructureBehavior.BrewingStationBehavior brewingStation = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            if (!brewingStation.IsEmpty() && brewingStation.CanBeFilled() && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
            {
                validTargets.Add(activityTargets[i]);
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        // Uses the same filter as TryCalculateContext but returns the whole list ordered by
        // distance, or null rather than an empty list when nothing qualifies.
        return(SortTargetsByDistance(validTargets, AIAgent.posInGrid));

    }

    protected override IEnumerator ExecuteActivitySteps()
    {

        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
        Structure structure = (Structure)activityExecutionTarget;
        StructureBehavior.BrewingStationBehavior brewingStation = structure.GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;

        // Checked here because the station may have changed between planning and execution.
        if (brewingStation.IsEmpty() || !brewingStation.CanBeFilled()) //Check validity
        {
            executedSuccessfuly = false;
            yield break;
        }

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time);

        // Checked again after the wait and before the interruption flag, so a station that became
        // empty or full during the wait fails the step.
        if (brewingStation.IsEmpty() || !brewingStation.CanBeFilled()) //Check validity
        {
            executedSuccessfuly = false;
            yield break;
        }
        // When interrupted, executedSuccessfuly is left as it was.
        if (!executionInterrupted)
        {
            brewingStation.Fill(brewingStationContentFillResource, fillAmount);
            executedSuccessfuly = true;
        }

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target)
    {
        // Cost is the recipe's consumption, whatever the target.
        return transaction.consumption;
    }
}

/*
 * Lets an NPC take a finished barrel out of a brewing station. The recipe passed in fixes which
 * product the activity collects and sets up its resource flow. Targets are brewing stations that
 * hold that product and have finished fermenting, and for which IsOrHasPlannedReservers is false
 * for this agent. The planner edge points at the nearest such station. Execution rechecks the
 * station before and after the timed wait and takes success from the barrel removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACGetFermentedResource : AIActivity
{
    /// <summary>
    /// Product taken from the recipe's first production entry. Every fill and fermentation check
    /// compares against it.
    /// </summary>
    private ResourceName brewingBarrelContent = ResourceName.Undefined;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// The recipe must have at least one production entry, since index 0 is read for both the name
    /// suffix and the barrel content.
    /// </summary>
    public ACGetFermentedResource(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ProductionRecipe recipe, int weight) : base(aiAgent, sfxData, bonusEquipment, recipe.production[0].first.resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        brewingBarrelContent = recipe.production[0].first.resourceName;
        ProcessRecipe(recipe);
        this.weight = weight;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(brewingBarrelContent);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool isSuitableTarget = false;
        Structure structure = targetable as Structure;
        if (structure != null)
        {
            // Both the structure name and the behaviour type must match. This is what lets later
            // code cast each target's behaviour to BrewingStationBehavior and use it directly.
            if (structure.GetStructureAsset().structureName == StructureName.BrewingStation && structure.GetStructureBehavior() is StructureBehavior.BrewingStationBehavior)
                isSuitableTarget = true;
        }

        return isSuitableTarget;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        // Select a target that is done fermenting
        List<IAITargetable> validTargets = new List<IAITargetable>();
        // This is the same filter as in TryGetValidTargets: keep a station only if it is filled
        // with this product, done fermenting, and IsOrHasPlannedReservers is false for this agent.
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            if (brewingStation.IsFilledWithContent(brewingBarrelContent) && brewingStation.IsDoneFermenting() && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
                validTargets.Add(activityTargets[i]);
        }

        if (validTargets.Count == 0)
            return null;

        List<IAITargetable> sortedValidTargets = AIActivity.SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
        // Unlike TryGetValidTargets, which returns the whole sorted list, the edge carries only
        // the single nearest station.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, sortedValidTargets[0]);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        // Select a target that is done fermenting
        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            if (brewingStation.IsFilledWithContent(brewingBarrelContent) && brewingStation.IsDoneFermenting() && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
                validTargets.Add(activityTargets[i]);
        }

        if (validTargets.Count == 0)
            return null;

        return AIActivity.SortTargetsByDistance(validTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        Structure structure = activityExecutionTarget as Structure;
        StructureBehavior.BrewingStationBehavior brewingStation = structure.GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;

        // Checked before the wait, so an empty or unfinished station fails at once instead of
        // after baseExecutionTime.
        if (!brewingStation.IsFilledWithContent(brewingBarrelContent) || !brewingStation.IsDoneFermenting())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Waits the raw baseExecutionTime, not a value passed through CalculateTargetTime.
        yield return ExecuteForTime(baseExecutionTime, true);

        // Checked again because the station can change while the wait runs. Either check failing
        // ends the activity as unsuccessful.
        if (!brewingStation.IsFilledWithContent(brewingBarrelContent) || !brewingStation.IsDoneFermenting())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // On interruption the success flag is left as it was. Otherwise it is whatever
        // RemoveUnsealedBarrel returns.
        if (!executionInterrupted)
            executedSuccessfuly = brewingStation.RemoveUnsealedBarrel();
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

/*
 * Lets an AI agent collect a sealed brewing barrel holding one content from a brewing station of
 * one StructureName. A station is usable when it is sealed, holds brewingBarrelContent, and is not
 * reserved or planned by another agent. TryCalculateContext turns the nearest such station into an
 * edge with the recipe transaction and a per-content "NPC_finishBrewing" state effect.
 * TryGetValidTargets returns all such stations by distance. ExecuteActivitySteps rechecks the
 * station around the timed wait, hands the recipe production to the agent and removes the barrel
 * only after that succeeds.
 */
using System.Collections;
using System.Collections.Generic;
public class ACCollectSealedBrewingBarrel : AIActivity
{
    /// <summary>
    /// Content the barrel must hold; it also names the activity and its state effect.
    /// </summary>
    private ResourceName brewingBarrelContent;
    private StructureName structureName;

    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    /// <summary>
    /// Consumption is booked against a target other than the agent, while production goes to the
    /// agent.
    /// </summary>
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public ACCollectSealedBrewingBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ResourceName brewingBarrelContent, ProductionRecipe recipe, StructureName structureName, int weight)
        : base(aiAgent, sfxData, bonusEquipment, brewingBarrelContent.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        ProcessRecipe(recipe);

        // The state effect key is built from the content name, so each content gets its own
        // effect.
        AddStateEffect("NPC_finishBrewing" + brewingBarrelContent.ToString(), true);

        // Weight is supplied by the caller rather than fixed.
        this.weight = weight;
        requiresProfession = false;
        this.brewingBarrelContent = brewingBarrelContent;
        this.structureName = structureName;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(brewingBarrelContent);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool ret = false;
        Structure structure = targetable as Structure;
        // Both the asset name and a BrewingStationBehavior are required, so the later casts hold
        // for accepted targets.
        if (structure != null && structure.GetStructureAsset().structureName == structureName &&
            structure.GetStructureBehavior() is StructureBehavior.BrewingStationBehavior)
            ret = true;

        return ret;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> availableTargets = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            // This filter is repeated in TryGetValidTargets and must stay the same in both places.
            if (brewingStation.IsSealed() && brewingStation.IsFilledWithContent(brewingBarrelContent) && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
            {
                availableTargets.Add(activityTargets[i]);
            }
        }

        if (availableTargets.Count == 0)
            return null;

        // The stations are ordered by distance from the agent's grid position, nearest first.
        List<IAITargetable> sortedAvailableTargets = SortTargetsByDistance(availableTargets, AIAgent.GetPosInGrid());

        // The nearest station, not the agent, is given to the edge in the second argument.
        return new GOAPPlanner.GOAPEdge(this, sortedAvailableTargets[0], transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> availableTargets = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;
            if (brewingStation.IsSealed() && brewingStation.IsFilledWithContent(brewingBarrelContent) && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
            {
                availableTargets.Add(activityTargets[i]);
            }
          
        }

        if (availableTargets.Count == 0)
            return null;

        return SortTargetsByDistance(availableTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure targetStructure = activityExecutionTarget as Structure;
        StructureBehavior.BrewingStationBehavior brewingSTation = targetStructure.GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;

        // A barrel already unsealed or emptied since planning fails the activity before any wait.
        if(!brewingSTation.IsSealed() || !brewingSTation.IsFilledWithContent(brewingBarrelContent)) 
        {
            executedSuccessfuly = false;
            yield break;
        }

        float time = CalculateTargetTime(baseExecutionTime);

        // The same condition is checked again after the wait, because the station can change
        // during it.
        yield return ExecuteForTime(time, false);

        if (!brewingSTation.IsSealed() || !brewingSTation.IsFilledWithContent(brewingBarrelContent))
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (!executionInterrupted)
        {
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            // The barrel is removed only when the agent accepted the production, so a failed
            // hand-over leaves it sealed in place.
            if(executedSuccessfuly)
                brewingSTation.RemoveSealedBarrel();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}

/*
 * Lets an AI agent empty a mashing tub of one StructureName once its content matches a given
 * resource and the tub allows collection. TryCalculateContext and TryGetValidTargets apply the
 * same three-part filter: collectable, holding filledContentResource, and not reserved or planned
 * by another agent. The first attaches only the nearest tub to its edge, while the second returns
 * every match sorted by distance. ExecuteActivitySteps checks the tub before and after the timed
 * wait, then removes its content. GetExecutionCost reports the recipe consumption as the price of
 * the activity.
 */
using System.Collections;
using System.Collections.Generic;
public class ACCollectFromMashingTubBarrel : AIActivity
{
    private StructureName structureName;
    /// <summary>
    /// Content the tub must hold for this activity to apply; one tub type can thus back several
    /// activities, one per content.
    /// </summary>
    private ResourceName filledContentResource;
    /// <summary>
    /// Taken from the recipe's first production entry and used only for the displayed gerund.
    /// </summary>
    private ResourceName producedResource;
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

    public ACCollectFromMashingTubBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, StructureName structureName, ResourceName filledContentResource, ProductionRecipe recipe, int weight, NPCProfessionName requiredProfession = NPCProfessionName.Undefined)
        : base(aiAgent, sfxData, bonusEquipment, recipe.production[0].first.resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        ProcessRecipe(recipe);

        // Weight comes from the caller rather than a fixed value, so different contents can carry
        // different planner costs.
        this.weight = weight;
        this.requiredProfession = requiredProfession;
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;
        this.filledContentResource = filledContentResource;
        producedResource = recipe.production[0].first.resourceName;
        this.structureName = structureName;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(producedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool ret = false;
        Structure structure = targetable as Structure;
        // Both the asset name and a MashingTubBehavior are required, so the later casts to
        // MashingTubBehavior hold for accepted targets.
        if (structure != null && structure.GetStructureAsset().structureName == structureName &&
            structure.GetStructureBehavior() is StructureBehavior.MashingTubBehavior)
            ret = true;

        return ret;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> availableTargets = new List<IAITargetable>();

        for(int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.MashingTubBehavior mashingTub = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
            // This filter is repeated in TryGetValidTargets; the two must agree, or the planner
            // could build an edge that finds no target.
            if (mashingTub.CanBeCollected() && mashingTub.HasFilledContent(filledContentResource) && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
            {
                availableTargets.Add(activityTargets[i]);
            }
        }

        if (availableTargets.Count == 0)
            return null;

        // Only the nearest match is passed to the edge; the others remain for later planning.
        List<IAITargetable> sortedAvailableTargets = SortTargetsByDistance(availableTargets, AIAgent.GetPosInGrid());

        // The edge uses the recipe consumption and production unchanged, one batch per edge.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, sortedAvailableTargets[0]);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> availableTargets = new List<IAITargetable>();

        for(int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.MashingTubBehavior mashingTub = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
            if (mashingTub.CanBeCollected() && mashingTub.HasFilledContent(filledContentResource) && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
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
        StructureBehavior.MashingTubBehavior mashingTub = targetStructure.GetStructureBehavior() as StructureBehavior.MashingTubBehavior;


        // A tub emptied or changed since planning fails the activity before any time is spent.
        if (!mashingTub.CanBeCollected() || !mashingTub.HasFilledContent(filledContentResource))
        {
            executedSuccessfuly = false;
            yield break;
        }

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, true);

        // Rechecked after the wait because another actor may have emptied or changed the tub while
        // the agent worked.
        if (!mashingTub.CanBeCollected() || !mashingTub.HasFilledContent(filledContentResource))
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (!executionInterrupted)
        {
            // Success rests on RemoveContent alone; an interrupted wait leaves executedSuccessfuly
            // unchanged.
            executedSuccessfuly = mashingTub.RemoveContent();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // Unlike the other collect activities here, the execution cost is the recipe consumption
        // rather than null.
        return transaction.consumption;
    }
}

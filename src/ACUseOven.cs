/*
 * Defines the activity of loading an oven-type structure of a configured kind and starting it
 * baking a product. Candidates are ovens that are empty or hold a different context. Planning
 * sorts them by distance before an inventory search that ignores reservers, while target listing
 * drops ovens for which IsOrHasPlannedReservers is true. After an uninterrupted wait, the oven
 * starts working for the baking recipe's total time divided by 60. The oven is closed at the end
 * either way. recipe sets this activity's transaction, and bakingRecipe supplies only the oven's
 * working time.
 */
using System.Collections.Generic;
public class ACUseOven : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private OvenContext ovenContext;
    private ResourceName product;
    private ProductionRecipe bakingRecipe;
    private GenericActivityGerund gerund;
    private StructureName structureToUse;

    /// <summary>
    /// The activity name comes from product rather than from either recipe.
    /// </summary>
    public ACUseOven(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, ProductionRecipe bakingRecipe, ResourceName product, OvenContext ovenContext, GenericActivityGerund gerund, StructureName structureToUse) : base(aiAgent, sfxData, bonusEquipments, product.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.structureToUse = structureToUse;

        this.ovenContext = ovenContext;
        this.product = product;
        this.bakingRecipe = bakingRecipe;
        this.gerund = gerund;
        ProcessRecipe(recipe);
        // AddProduceStateEffect registers product as an effect of this step, even though execution
        // never calls ProcessProduction.
        AddProduceStateEffect(product);

        // Weight 3 is higher than the 2 used by the heating and collecting activities.
        weight = 3;
        requiresProfession = false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(gerund) + " " + LocalizationManager.GetDisplayName(product);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool valid = false;
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == this.structureToUse)
            valid = true;

        return valid;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0) return null;
        List<IAITargetable> ovens = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.OvenBehavior oven = (StructureBehavior.OvenBehavior)((Structure)activityTargets[i]).GetStructureBehavior();
            // This keeps an oven that is empty or holds a different ovenContext, the same filter
            // ACHeatInOpenOven uses.
            if (oven.IsEmpty() || !oven.HasContext(ovenContext))
            {
                ovens.Add(activityTargets[i]);
            }
        }

        if (ovens.Count == 0) return null;

        // The inventory search receives candidates nearest first. The cost copy is adjusted by
        // reference and then placed in the edge.
        ovens = SortTargetsByDistance(ovens, AIAgent.GetPosInGrid());
        List<ResourceCostTuple> cost = DeepCopyConsumption();

        IAITargetable bestTarget = this.TryGetBestTargetByInventoryWithoutReservers(ovens, ref cost, node);

        if (bestTarget != null)
        {
            return new GOAPPlanner.GOAPEdge(this, bestTarget, cost, transaction.production, stateEffects,
                statePreconditions, node, weight);
        }

        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0) return null;
        List<IAITargetable> ovens = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            var oven = (Structure)activityTargets[i];
            StructureBehavior.OvenBehavior ovenBehavior = (StructureBehavior.OvenBehavior)oven.GetStructureBehavior();
            // Unlike planning, this listing also skips ovens for which
            // IsOrHasPlannedReservers(AIAgent) is true.
            if (!oven.IsOrHasPlannedReservers(AIAgent))
            {
                if (ovenBehavior.IsEmpty() || !ovenBehavior.HasContext(ovenContext))
                {
                    ovens.Add(activityTargets[i]);
                }
            }
        }
        if (ovens.Count == 0) return null;
        return SortTargetsByDistance(ovens, AIAgent.posInGrid);
    }
    
    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        Structure structure = ((Structure)activityExecutionTarget);
        StructureBehavior.OvenBehavior structureBehavior = (StructureBehavior.OvenBehavior)structure.GetStructureBehavior();
        // Open is skipped when the oven is already open.
        if (!structureBehavior.IsOpen())
        {
            structureBehavior.Open();
        }
        float executionTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTime, true);
        if (!executionInterrupted)
        {
            // The working time is recipeTimeTotalInSeconds divided by 60; for example, a
            // 1200-second baking recipe gives 20. ovenContext is passed along, and it is what
            // later filters compare through HasContext.
            structureBehavior.StartWorking(bakingRecipe.recipeTimeTotalInSeconds / 60f, product, ovenContext);
            executedSuccessfuly = true;
        }
        else
        {
            // An interrupted load starts no baking and resets the target's elapsed time. Close
            // runs in both branches.
            activityExecutionTarget.SetTimePassed(0);
        }
        structureBehavior.Close();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

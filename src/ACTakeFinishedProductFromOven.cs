/*
 * Defines the activity of collecting a finished product from an oven-type structure of a
 * configured kind and crediting it to the agent. Planning and target listing keep only ovens where
 * IsDoneBakingProduct reports the product ready. Planning scales the recipe's transaction toward
 * the node's demand, with the count of such ovens as the limit. Execution rechecks the bake, opens
 * the oven, waits, then finishes it and closes it.
 */
using System.Collections.Generic;
public class ACTakeFinishedProductFromOven : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private ResourceName product;
    private string statePrecondition;
    private OvenContext ovenContext;
    private StructureName structureToUse;

    public ACTakeFinishedProductFromOven(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, OvenContext ovenContext, StructureName structureToUse) : base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.structureToUse = structureToUse;
        ProcessRecipe(recipe);
        // The constructor registers the NPC_emptyOven state effect. product is the recipe's first
        // production entry, which is the same value passed to the base as the name.
        AddStateEffect("NPC_emptyOven", true, true);
        product = recipe.production[0].first.resourceName;
        this.ovenContext = ovenContext;
        weight = 2;

        requiresProfession = false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(product);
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
            // Only ovens that report this exact product as done baking are kept.
            if (oven.IsDoneBakingProduct(product))
            {
                ovens.Add(activityTargets[i]);
            }
        }

        // With no finished oven there is nothing to collect, so no edge is built.
        if (ovens.Count == 0) return null;

        // Demand is read from the node's resource flow. If the node tracks the product, its
        // maximum demand is recorded; otherwise the dictionary stays empty.
        Dictionary<ResourceName, int> productionRelativeToContext = new Dictionary<ResourceName, int>();

        if (node.HasResourceInResourceFlow(product))
        {
            productionRelativeToContext.Add(product, node.GetResourceFlow()[product].GetMaximumDemand());
        }

        // The local transaction shadows the field. ovens.Count is passed as the completion limit,
        // and the edge weight is multiplied by finalCompletions. For example, weight 2 with 3
        // completions gives an edge weight of 6.
        var transaction = ActivityTransaction.GetMultipliedTransactionToDemand(this.transaction, productionRelativeToContext, ovens.Count, out var finalCompletions);

        // This edge targets the agent itself rather than any one oven.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight * finalCompletions);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0) return null;
        List<IAITargetable> ovens = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.OvenBehavior oven = (StructureBehavior.OvenBehavior)((Structure)activityTargets[i]).GetStructureBehavior();

            if (oven.IsDoneBakingProduct(product))
            {
                ovens.Add(activityTargets[i]);
            }
        }
        if (ovens.Count == 0) return null;

        return SortTargetsByDistance(ovens, AIAgent.posInGrid);
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        Structure structure = ((Structure)activityExecutionTarget);
        StructureBehavior.OvenBehavior structureBehavior = (StructureBehavior.OvenBehavior)structure.GetStructureBehavior();
        // The oven's state can change between planning and execution. If the product is not ready,
        // the coroutine ends at once without opening the oven or setting the success flag.
        if (!structureBehavior.IsDoneBakingProduct(product)) yield break;

        if (!structureBehavior.IsOpen())
        {
            structureBehavior.Open();
        }
        float executionTime = CalculateTargetTime(baseExecutionTime);

        // Only an uninterrupted wait finishes the oven and credits production through
        // ProcessProduction. An interrupted wait resets the target's elapsed time to zero instead.
        // Close runs in both cases.
        yield return ExecuteForTime(executionTime, true);
        if (!executionInterrupted)
        {
            structureBehavior.FinishWorking();
            executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
        }
        else
        {
            activityExecutionTarget.SetTimePassed(0);
        }
        structureBehavior.Close();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

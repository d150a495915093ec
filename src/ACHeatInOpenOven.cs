/*
 * Defines a planner activity in which an agent heats consumedResource in an oven-type structure of
 * a configured kind and receives the recipe's first product. Both planning and target listing keep
 * only ovens that are empty or whose current context differs from this activity's context.
 * Planning chooses among them through TryGetBestTargetByInventory, and target listing sorts them
 * nearest first. Execution opens the oven, starts it working for the computed time, waits, then
 * finishes and closes it before crediting production. Consumption is flagged as Other and
 * production as Agent.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class ACHeatInOpenOven : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private ResourceName consumedResource;
    private OvenContext context;
    private StructureName structureToUse;

    /// <summary>
    /// The name passed to the base is the first production entry of the recipe, so a recipe with an
    /// empty production list makes the constructor throw.
    /// </summary>
    public ACHeatInOpenOven(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName consumedResource, ProductionRecipe recipe, OvenContext context, StructureName structureToUse) : base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.structureToUse = structureToUse;

        this.consumedResource = consumedResource;
        ProcessRecipe(recipe);
        weight = 2;

        // requiresProfession is cleared, and context is stored for both the oven filter and the
        // StartWorking call.
        requiresProfession = false;
        this.context = context;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Heating) + " " + LocalizationManager.GetDisplayName(consumedResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // The type pattern rejects any targetable that is not a Structure, and the asset name must
        // equal structureToUse.
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == this.structureToUse) 
            return true;

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // An empty target list yields no edge. The loop below keeps an oven that is empty or holds
        // a different context, so an oven already running this same context is skipped. For
        // example, three ovens (one empty, one with this context, one with another) leave two
        // candidates.
        if (activityTargets.Count == 0) return null;
        List<IAITargetable> ovens = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            // The casts throw if a target is not a Structure or if its behavior is not an
            // OvenBehavior.
            StructureBehavior.OvenBehavior oven = (StructureBehavior.OvenBehavior)((Structure)activityTargets[i]).GetStructureBehavior();
            if (oven.IsEmpty() || !oven.HasContext(context))
            {
                ovens.Add(activityTargets[i]);
            }
        }

        // Cost is a deep copy so the search can adjust it by reference without altering
        // transaction.consumption. The edge carries the adjusted copy.
        List<ResourceCostTuple> cost = DeepCopyConsumption();

        IAITargetable bestTarget = this.TryGetBestTargetByInventory(ovens, ref cost, node, false);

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
            StructureBehavior.OvenBehavior oven = (StructureBehavior.OvenBehavior)((Structure)activityTargets[i]).GetStructureBehavior();
            if (oven.IsEmpty() || !oven.HasContext(context))
            {
                ovens.Add(activityTargets[i]);
            }
        }

        return SortTargetsByDistance(ovens, AIAgent.posInGrid);
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.OvenBehavior structureBehavior = (StructureBehavior.OvenBehavior)((Structure)activityExecutionTarget).GetStructureBehavior();
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        // Open, StartWorking, the timed wait, FinishWorking and Close run in that order whether or
        // not the wait was interrupted, so the oven ends closed either way. Only production
        // depends on the interruption flag.
        float executionTime = CalculateTargetTime(baseExecutionTime);
        structureBehavior.Open();
        structureBehavior.StartWorking(executionTime, consumedResource, context);
        yield return ExecuteForTime(executionTime, false);
        // Elapsed time is reset right after the wait, so the next run of this activity starts from
        // zero.
        this.ResetTimePassed();
        structureBehavior.FinishWorking();
        structureBehavior.Close();
        // Only an uninterrupted step succeeds: success then depends on ProcessProduction when there
        // is production, and is assumed when there is none.
        if (!executionInterrupted)
        {
            if (transaction != null && transaction.production != null)
                executedSuccessfuly = AIAgent.ProcessProduction(transaction.production, activityExecutionTarget);
            else executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

/*
 * Defines an activity in which an agent with the Smelting profession runs a bloomery to make the
 * recipe's first product. Planning picks a bloomery from all activity targets by inventory and
 * carries the adjusted cost. Target listing sorts every bloomery by distance without checking its
 * state. Execution stores the bloomery's behavior in a field, starts blooming, waits and then
 * clears it. The 0.7 checkpoint calls Open, which reads that field, so ExecuteActivitySteps must
 * have assigned it first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class ACUseBloomeryFor : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    private StructureBehavior.BloomeryBehavior structureBehavior;
    private ResourceName bloomResource;

    public ACUseBloomeryFor(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe) : base(aiAgent, sfxData, bonusEquipments, recipe.production[0].first.resourceName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        // bloomResource is the first production entry, matching the name passed to the base, and
        // feeds the gerund.
        bloomResource = recipe.production[0].first.resourceName;
        ProcessRecipe(recipe);

        weight = 2;
        // Unlike the other activities here, this one requires a profession, set to Smelting.
        requiredProfession = NPCProfessionName.Smelting;
        requiresProfession = true;

        // The single checkpoint pairs 0.7 with Open. It depends on structureBehavior, which is
        // assigned only when execution starts.
        checkpoints = new List<Tuple<float, CheckpointAction>>
        {
            new (0.7f, Open)
        };
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Making) + " " + LocalizationManager.GetDisplayName(bloomResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Structure structure && structure.GetStructureAsset().structureName == StructureName.Bloomery)
            return true;
        return false;
    }

    /// <summary>
    /// No edge is built when the inventory search returns no target.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0) return null;
        List<ResourceCostTuple> transactionCost = DeepCopyConsumption();
        // The search adjusts transactionCost by reference, and the edge carries that adjusted
        // cost.
        IAITargetable target = this.TryGetBestTargetByInventory(activityTargets, ref transactionCost, node, false);
        if (target == null) return null;
        return new GOAPPlanner.GOAPEdge(this, target, transactionCost, transaction.production, stateEffects, statePreconditions, node, weight);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0) return null;
        // Every validated bloomery is listed nearest first, with no check on whether it is already
        // blooming.
        return SortTargetsByDistance(activityTargets, AIAgent.posInGrid);
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        structureBehavior = (StructureBehavior.BloomeryBehavior)((Structure)activityExecutionTarget).GetStructureBehavior();
        var executionTime = CalculateTargetTime(baseExecutionTime);

        structureBehavior.StartBlooming();

        yield return ExecuteForTime(executionTime, true);
        // Clear runs whether or not the wait was interrupted. Success is flagged without calling
        // ProcessProduction, and an interrupted run resets timePassed to zero.
        structureBehavior.Clear();
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }
        else
        {
            timePassed = 0;
        }
    }

    /// <summary>
    /// Invoked through the checkpoint list; it throws if execution has not yet assigned
    /// structureBehavior.
    /// </summary>
    public void Open()
    {
        structureBehavior.Open();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

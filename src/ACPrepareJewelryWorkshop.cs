/*
 * Sets up a jewelcrafting table so that it holds a work state for one prepared produce resource,
 * and sets a state effect named after that resource. Planning keeps only tables that have no work
 * state yet and for which IsOrHasPlannedReservers returns false. It then lets the inventory-based
 * chooser pick one and settle the resource spending. Execution works the table for the scaled base
 * time and, when not interrupted, stores the resource as the table's work state.
 */
using System.Collections;
using System.Collections.Generic;

public class ACPrepareJewelryWorkshop : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// Written into the table's work state on success and appended to the state effect name, so
    /// each resource gets its own effect.
    /// </summary>
    private ResourceName preparedProduceResource;
    private string craftedStateSuffix;

    public ACPrepareJewelryWorkshop(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName preparedProduceResource, ProductionRecipe recipe, NPCProfessionName professionName, int weight)
        : base(aiAgent, sfxData, bonusEquipments, preparedProduceResource.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.preparedProduceResource = preparedProduceResource;
        ProcessRecipe(recipe);

        AddStateEffect("NPC_hasPreparedJWorkshop" + preparedProduceResource.ToString(), true, true);

        this.weight = weight;
        requiredProfession = professionName;
        // NPCProfessionName.Undefined means no profession is required.
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure? structure = targetable as Structure;
        if (structure != null && structure.GetStructureBehavior() is StructureBehavior.JewelcraftingTableBehavior)
        {
            return true;
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        List<IAITargetable> validTargets = activityTargets;
        if (validTargets.Count == 0)
            return null;

        // The chooser receives potentialSpendings by ref and may change it; the edge carries
        // whatever list it leaves there.
        List<ResourceCostTuple>? potentialSpendings = DeepCopyConsumption();
        List<IAITargetable> realValidTargets = new List<IAITargetable>();

        foreach (IAITargetable validTarget in validTargets)
        {
            // The casts assume every target is a structure with a jewelcrafting table behavior;
            // any other entry would throw here.
            if (!((validTarget as Structure).GetStructureBehavior() as StructureBehavior.JewelcraftingTableBehavior).HasWorkState()
                && !validTarget.IsOrHasPlannedReservers(AIAgent))
            {
                realValidTargets.Add(validTarget);
            }
        }

        IAITargetable? result =
            TryGetBestTargetByInventory(realValidTargets, ref potentialSpendings, node, false);
        if (result == null)
            return null;
        
        return new GOAPPlanner.GOAPEdge(this, result, potentialSpendings, transaction.production, stateEffects,
            statePreconditions, node, weight);
    }

    protected override List<IAITargetable>? TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> validTargets = activityTargets;
        if (validTargets.Count == 0)
            return null;

        List<IAITargetable> realValidTargets = new List<IAITargetable>();
        foreach (IAITargetable validTarget in validTargets)
        {
            // Unlike planning, this filter ignores planned reservers and only drops tables that
            // already hold a work state; the remaining tables are ordered by distance from the
            // agent.
            if (!((validTarget as Structure).GetStructureBehavior() as StructureBehavior.JewelcraftingTableBehavior).HasWorkState())
            {
                realValidTargets.Add(validTarget);
            }
        }

        if (realValidTargets.Count == 0)
            return null;

        return SortTargetsByDistance(realValidTargets, AIAgent.posInGrid);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        StructureBehavior.JewelcraftingTableBehavior jeweleryBench = ((activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.JewelcraftingTableBehavior);
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;

        jeweleryBench.ToggleActiveState(true);

        float targetTime = CalculateTargetTime(baseExecutionTime);
        if (jeweleryBench.HasWorkState()) //if the table is already being used by someone else
        {
            executedSuccessfuly = false;
            yield break;
        }

        yield return ExecuteForTime(targetTime, true, null, true);

        // Only an uninterrupted run stores the work state, so an interrupted preparation leaves
        // the table without one.
        if (!IsExecutionInterrupted())
        {
            executedSuccessfuly = true;

            jeweleryBench.SetWorkState(preparedProduceResource);
        }
        else
        {
            executedSuccessfuly = false;
        }

        // The active state is turned off after both success and interruption.
        jeweleryBench.ToggleActiveState(false);
    }

    /// <summary>
    /// The cost is the transaction's consumption whatever the target.
    /// </summary>
    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    /// <summary>
    /// Returns true, so the target's access points are reserved while this runs.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target) => true;
}

/*
 * Lets an NPC that has just performed on a stage step off it and move the stage's free resources
 * into its inventory. Planning only requires the NPC_playAtTheatre state: TryCalculateContext
 * always returns an edge aimed at the agent with no resource lists. The amounts are therefore set
 * at execution time, from GetExecutionCost on the stage the agent occupies, which
 * TryGetValidTargets supplies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;
using Debuffs;
using StructureBehavior;

public class ACEmptyTheatreAfterPlay : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public ACEmptyTheatreAfterPlay(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", ActivityLaborCategory.None)
    {
        // The NPC_playAtTheatre precondition ties this activity to a plan where the play step came
        // before it.
        AddStateEffect("NPC_emptyTheatreAfterPlay", true);
        AddStatePrecondition("NPC_playAtTheatre", true);

        weight = 4;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure == null)
        {
            return false;
        }

        var structBehavior = structure.GetStructureBehavior();
        return structBehavior is StageBehavior;
    }
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // The edge carries no consumption or production, so planning never looks at what the stage
        // holds.
        return new GOAPPlanner.GOAPEdge(
            activity: this,
            consumptionTarget: AIAgent,
            consumption: null,
            production: null,
            effects: stateEffects,
            preconditions: statePreconditions,
            parentNode: node,
            weight: weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // The target is whatever the agent currently occupies; null, or an object whose Equals
        // reports null, gives no target.
        var theatre = AIAgent.occupiedTargetable;
        if (theatre == null || theatre.Equals(null))
        {
            return null;
        }

        var targets = new List<IAITargetable>();
        targets.Add(theatre);
        return targets;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        AIAgent.LeaveTargetable(); // Leave the stage while we empty the resources

        var transfer = AIAgent.GetReservedResources();
        // An empty reservation counts as success with no wait, so a stage with nothing left does
        // not fail the plan.
        if (transfer.Count != 0)
        {
            float executionTime = CalculateTargetTime(baseExecutionTime);

            // The timed wait runs only when something is to be moved.
            yield return ExecuteForTime(executionTime);


            if (!executionInterrupted)
            {
                executedSuccessfuly = AIAgent.ProcessTransaction(transfer);
            }
        }
        else
        {
            executedSuccessfuly = true;
        }
    }
    /// <summary>
    /// Unlike the other emptying activities, no access points are reserved.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // Lists the full free amount of each resource in the stage's inventory; a stage with
        // nothing free returns null.
        IInventoryView inv = target.GetInventory();
        List<ResourceCostTuple> resourceCostTuples = new List<ResourceCostTuple>();
        foreach (var resource in inv.GetExistingResourceContent())
        {
            int freeAmount = resource.Value.GetFreeAmount();
            if (freeAmount > 0)
            {
                resourceCostTuples.Add(new ResourceCostTuple(resource.Key, freeAmount));
            }
        }
        if (resourceCostTuples.Count == 0)
        {
            return null;
        }
        return resourceCostTuples;
    }
}

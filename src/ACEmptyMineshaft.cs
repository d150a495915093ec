/*
 * Collects the free contents of the nearest mineshaft that should be emptied. TryCalculateContext
 * refuses while the agent holds any unblocked resource, then picks the target and builds an edge
 * whose consumption and production are the shaft's free resources. A prioritized goal narrows the
 * choice to prioritized shafts. Execution leaves any occupied targetable, waits the scaled base
 * time and processes the reserved resources.
 */
using System.Collections;
using System.Collections.Generic;

public class ACEmptyMineshaft : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public ACEmptyMineshaft(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        this.AddStateEffect("NPC_emptyMineshaft", true, true);
        this.weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        var targetStructure = targetable as Structure;

        return targetStructure != null && targetStructure.GetStructureBehavior() is StructureBehavior.MineshaftBehavior;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        foreach (var resourceContent in AIAgent.GetInventory().GetExistingResourceContent())
        {
            if (resourceContent.Value.GetUnblockedAmount() > 0)
            {
                return null;
            }
        }

        if (activityTargets.Count == 0)
        {
            return null;
        }

        // Under GEmptyMineshaftPrioritized, only shafts flagged as prioritized are considered;
        // otherwise any shaft that should be emptied qualifies.
        bool isPrioritized = node.GetGoal() is GEmptyMineshaftPrioritized;

        IAITargetable target = null;
        int minDistanceSqr = int.MaxValue;
        var agentPosInGrid = AIAgent.GetPosInGrid();
        // Picks the nearest shaft by squared grid distance. From (0,0,0), a shaft at (1,1,0) with
        // 2 beats one at (3,4,0) with 25, and on a tie the earlier target stays because the
        // comparison is strict.
        foreach (var targetIter in activityTargets)
        {
            var structure = targetIter as Structure;
            // Each target is treated as a mineshaft structure, the kind ValidateTargetable
            // accepts.
            StructureBehavior.MineshaftBehavior mineshaftBehavior = structure.GetStructureBehavior() as StructureBehavior.MineshaftBehavior;
            if (mineshaftBehavior.ShouldBeEmptied())
            {
                if (!isPrioritized || mineshaftBehavior.IsPrioritized())
                {
                    var sqrMag = (structure.GetPosInGrid() - agentPosInGrid).sqrMagnitude;
                    if (sqrMag < minDistanceSqr)
                    {
                        minDistanceSqr = sqrMag;
                        target = targetIter;
                    }
                }
            }
        }

        if (target != null)
        { 
            List<ResourceCostTuple> content = new List<ResourceCostTuple>();

            var targetInventory = target.GetInventory().GetExistingResourceContent();

            // Only resources with a free amount above zero go into the edge, and the list stays
            // empty if none are free.
            foreach (var resource in targetInventory)
            {
                int freeResourceAmount = resource.Value.GetFreeAmount();

                if (freeResourceAmount > 0)
                {
                    content.Add(new ResourceCostTuple(resource.Key, freeResourceAmount));
                }
            }

            return new GOAPPlanner.GOAPEdge(this, target, content, content, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Uses the target chosen at planning time.
        return GetValidTargetByPlannedTarget();
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var npc = (ActiveNPC)AIAgent.AIAgentType;

        // Any occupied targetable is left before the timed wait.
        AIAgent.LeaveTargetable();

        float executionTimeExtra = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTimeExtra);

        if (!IsExecutionInterrupted())
        {
            var resourcesToStore = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToStore);
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;


    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> executionCost = new List<ResourceCostTuple>();

        foreach (var consumption in AIAgent.CAPlanStep.consumption)
        {
            executionCost.Add(new ResourceCostTuple(consumption.Key, consumption.Value));
        }

        return executionCost;
    }
}

/*
 * Plans and runs a tanner loading a hide into a tanning pit. It follows the same pattern as
 * placing a hide on a log, but the planning edge carries the LoadTanningPit recipe's consumption
 * and production, and GetExecutionCost reports that consumption. Target selection keeps pits that
 * are not full, nearest first. A completed wait ends with InsertHide on the pit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACSoakHide : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACSoakHide(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
        : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["LoadTanningPit"]);
        // Sets NPC_loadTanningPit as this activity's state effect for the planner.
        AddStateEffect("NPC_loadTanningPit", true);
        this.weight = 2;
        this.requiredProfession = NPCProfessionName.Tanning;
        this.requiresProfession = true;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.TanningPit)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The first pit that is not full is enough to produce an edge. The edge takes the recipe's
    /// consumption and production directly, with no copy and no chosen pit. Returns null if every
    /// pit is full or there are none.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        for (int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningPitBehavior;
            if (targetBehavior.IsFull() == false)
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight);
            }
        }
        return null;
    }

    /// <summary>
    /// The cost is the recipe's consumption list itself, the same list passed into the planning
    /// edge.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    /// <summary>
    /// Keeps pits whose IsFull is false, ordered by distance from the agent. Null means every pit
    /// is full.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> unfilledTanningPits = new List<IAITargetable>();
        for(int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningPitBehavior;
            if (targetBehavior.IsFull() == false)
            {
                unfilledTanningPits.Add(activityTargets[i]);
            }
        }

        if (unfilledTanningPits.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(unfilledTanningPits, this.AIAgent.posInGrid, 0);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        var tanningPit = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.TanningPitBehavior;

        var executionTime = CalculateTargetTime(baseExecutionTime);
        // The same wait as the other tanning steps; the pit is only changed if nothing interrupted
        // it.
        yield return ExecuteForTime(executionTime, false, null, true);
        if (!executionInterrupted)
        {
            tanningPit.InsertHide();
            executedSuccessfuly = true;
        }
        yield break;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Returns true for any pit, so this activity always counts as reserving access points.
        return true;
    }
}

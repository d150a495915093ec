/*
 * Plans and runs a tanner placing a hide on a tanning log. Planning only asks whether any log is
 * not full. Target selection lists the non-full logs nearest first. Execution waits out the work
 * time and then calls InsertHide on the chosen log. The LoadTanningLog recipe is processed and the
 * NPC_loadTanningLog state effect is added on construction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPutHideOnLog : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACPutHideOnLog(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
        : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["LoadTanningLog"]);
        AddStateEffect("NPC_loadTanningLog", true);
        this.weight = 2;
        this.requiredProfession = NPCProfessionName.Tanning;
        this.requiresProfession = true;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // Only structures named TanningLog are accepted, so the behavior casts below expect a
        // TanningLogBehavior.
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.TanningLog)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns an edge as soon as one log is not full. The edge carries no resources and no
    /// specific log, leaving the log choice to TryGetValidTargets.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        for (int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningLogBehavior;
            if (targetBehavior.IsFull() == false)
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for every target: this activity declares no cost, and its planning edge carries
    /// null resources.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// Collects logs whose IsFull is false and sorts them by distance from the agent's grid
    /// position. Null is returned when none remain.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> tanningLogs = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningLogBehavior;
            if (targetBehavior.IsFull() == false)
            {
                tanningLogs.Add(activityTargets[i]);
            }
        }

        if (tanningLogs.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(tanningLogs, this.AIAgent.posInGrid, 0);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        var tanningLog = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.TanningLogBehavior;

        var executionTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(executionTime, false, null, true);
        if (!executionInterrupted)
        {
            // The hide is inserted and success set only when the wait finished uninterrupted.
            tanningLog.InsertHide();
            executedSuccessfuly = true;
        }
        yield break;
    }

    /// <summary>
    /// Returns true for every target, so the activity always counts as reserving access points on
    /// the log.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

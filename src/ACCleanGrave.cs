/*
 * Defines a timed grave-cleaning activity and a graveyard-keeping variant of it.
 * CleanGraveProcedure accepts any structure whose behavior is a GraveBehavior and waits a scaled
 * 2000 base time. On an uninterrupted finish it hands any transaction production to the agent and
 * then calls Clean on the grave. ACCleanGraveClergy adds the profession requirement, its state
 * effect and weight, and the target choice: a grave that is not clean and for which
 * IsOrHasPlannedReservers is false for this agent.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using static Inventory;
using UnityEngine;

public abstract class CleanGraveProcedure : AIActivity
{    
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// Resources flow from a target other than the agent, and any production goes to the agent.
    /// </summary>
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public CleanGraveProcedure(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, string subName) : base(aiAgent, sfxData, bonusEquipments, subName, ActivityLaborCategory.None)
    {
        baseExecutionTime = 2000f;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACCleaningGrave");
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool valid = false;
        Structure structure = targetable as Structure;
        if (structure != null)
        {
            if (structure.GetStructureBehavior() is StructureBehavior.GraveBehavior)
            {
                valid = true;
            }
        }
        return valid;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        // The grave behavior is taken before the wait so that Clean can be called on it
        // afterwards.
        var grave = (this.activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.GraveBehavior;

        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, true, null, true);

        if (!executionInterrupted)
        {
            this.executedSuccessfuly = true;
            // Production is only processed when a transaction exists. Without one, the grave is
            // still cleaned on an uninterrupted finish.
            if(transaction != null)
            {
                AIAgent.ProcessProduction(transaction.production, this.activityExecutionTarget);
            }
            grave.Clean();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

public class ACCleanGraveClergy : CleanGraveProcedure
{
    public ACCleanGraveClergy(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
    {
        // Only NPCs with the Graveyardkeeping profession can run this variant, at a planner weight
        // of 3.
        this.requiresProfession = true;
        this.requiredProfession = NPCProfessionName.Graveyardkeeping;
        AddStateEffect("NPC_cleanGraveClergy", true, true);
        this.weight = 3;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        // This takes the first match in list order without sorting. TryGetValidTargets below
        // applies the same test but returns every match sorted by distance from the agent.
        foreach (var target in activityTargets)
        {
            var behavior = (target as Structure).GetStructureBehavior() as StructureBehavior.GraveBehavior;
            if (!target.IsOrHasPlannedReservers(this.AIAgent) && behavior.IsNotClean())
            {
                return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, this.weight);
            }
        }
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if(this.activityTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> structureWrappers = new List<IAITargetable>();
        foreach (var target in this.activityTargets)
        {
            var behavior = (target as Structure).GetStructureBehavior() as StructureBehavior.GraveBehavior;
            if (!target.IsOrHasPlannedReservers(this.AIAgent) && behavior.IsNotClean())
            {
                structureWrappers.Add(target);
            }
        }
        return SortTargetsByDistance(structureWrappers, this.AIAgent.posInGrid, 0);
    }
}

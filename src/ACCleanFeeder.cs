/*
 * Lets an NPC clean an outdoor feeder that needs it. ValidateTargetable admits only OutdoorFeeder
 * structures. TryCalculateContext and TryGetValidTargets then pick, nearest first, feeders whose
 * behavior reports RequiresCleaning and that no other NPC holds or plans to hold.
 * ExecuteActivitySteps wraps a timed wait between StartCleaning and StopCleaning, and it applies
 * CleanFeeder only if the wait was not interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using StructureBehavior;
using UnityEngine;
public class ACCleanFeeder : AIActivity
{
    public ACCleanFeeder(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_feederCleaned", true, true);
        weight = 2;
        requiresProfession = false;
        baseExecutionTime = 500f;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.OutdoorFeeder)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when any current or planned reserver is an ActiveNPC other than this agent's
    /// own, so two NPCs do not pick the same feeder. Reservers that are not ActiveNPC are ignored,
    /// and so is this agent's own reservation.
    /// </summary>
    private bool IsReservedByNPC(IAITargetable target)
    {
        foreach (AIAgent reserver in target.GetCurrentAndPlannedReservers())
        {
            ActiveNPC activeNPC = reserver.AIAgentType as ActiveNPC;
            if (activeNPC != null && activeNPC != (ActiveNPC)this.AIAgent.AIAgentType)
            {
                return true;
            }
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        // The sorted list replaces the field, so the first match in the loop below is the nearest
        // feeder that is not held by another NPC and needs cleaning.
        activityTargets = SortTargetsByDistance(activityTargets, this.AIAgent.GetPosInGrid(), 0);
        foreach (IAITargetable target in activityTargets)
        {
            if(IsReservedByNPC(target))
            {
                continue;
            }
            if(((FeederBehavior)((Structure)target).GetStructureBehavior()).RequiresCleaning())
            {
                return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, this.weight);
            }
        }
        return null;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (this.activityTargets.Count == 0)
        {
            return null;
        }
        List<IAITargetable> results = new List<IAITargetable>();
        foreach (IAITargetable target in this.activityTargets)
        {
            // This applies the same two tests as TryCalculateContext in the other order, but it
            // keeps every match instead of the first and leaves the field unsorted.
            if (((FeederBehavior)((Structure)target).GetStructureBehavior()).RequiresCleaning() && !IsReservedByNPC(target))
            {
                results.Add(target);
            }
        }
        return SortTargetsByDistance(results, this.AIAgent.posInGrid, 0);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var feeder = (this.activityExecutionTarget as Structure);
        var feederBehavior = feeder.GetStructureBehavior() as FeederBehavior;
        ActiveNPC activeNPC = (ActiveNPC)this.AIAgent.AIAgentType;

        // The feeder may have been cleaned between planning and execution. That case ends at once
        // without waiting and still counts as a success.
        if(!((FeederBehavior)((Structure)activityExecutionTarget).GetStructureBehavior()).RequiresCleaning())
        {
            this.executedSuccessfuly = true;
            yield break;
        }

        feederBehavior.StartCleaning();

        // The 500 base time set in the constructor is scaled by CalculateTargetTime before the
        // wait.
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false, null, true);

        if (!executionInterrupted)
        {
            this.executedSuccessfuly = true;
            
            feederBehavior.CleanFeeder(this.AIAgent);
        }
        // This runs whether or not the wait was interrupted, so the cleaning state started above
        // is always ended.
        feederBehavior.StopCleaning();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}

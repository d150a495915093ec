/*
 * Lets an NPC clear free resources off stage structures into its own inventory, except during the
 * theatre walk hours. ValidateTargetable admits only structures whose behavior is a StageBehavior.
 * TryCalculateContext scans activityTargets nearest first and builds an edge for the first stage
 * holding anything free, taking the full free amount with no capacity limit. Target lookup through
 * the plan step and the timed transaction work as in store emptying.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;
using Debuffs;
using StructureBehavior;

public class ACEmptyTheatre : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    /// <summary>
    /// Sets the NPC_emptyTheatre state effect, a weight of 4 and the shared transaction time; no
    /// difficulty or profession flags are overridden here.
    /// </summary>
    public ACEmptyTheatre(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_emptyTheatre", true);

        weight = 4;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Any targetable that is not a Structure is rejected before its behavior is inspected.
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
        // The blocked window is half-open: with an example start of 18 and end of 22, hours 18 to
        // 21 return null and hour 22 is allowed. If the start is not below the end, no hour is
        // blocked.
        uint hour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        if (hour >= TheatreManager.instance.theatreData.theatreStartWalkHour
            && hour < TheatreManager.instance.theatreData.theatreEndHour)
        {
            return null; // Not allowed to empty theatres during the theatre walk
        }

        // Sort by distance
        List<IAITargetable> targets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid(), 0);

        // Target theatre with resources left.
        foreach (IAITargetable targetable in targets)
        {
            // Every resource's full free amount is listed, with no check against the agent's
            // carrying capacity.
            var fulfillingInventory = targetable.GetInventory();
            var resourcesToRemove = new List<ResourceCostTuple>();
            foreach (var resource in fulfillingInventory.GetExistingResourceContent())
            {
                int freeAmount = resource.Value.GetFreeAmount();
                if (freeAmount > 0)
                {
                    resourcesToRemove.Add(new ResourceCostTuple(resource.Key, freeAmount));
                }
            }

            // The first stage in distance order with any free resource wins; stages whose contents
            // are all reserved are passed over.
            if (resourcesToRemove.Count != 0)
            {
                return new GOAPPlanner.GOAPEdge(
                    activity: this,
                    consumptionTarget: targetable,
                    consumption: resourcesToRemove,
                    production: resourcesToRemove,
                    effects: stateEffects,
                    preconditions: statePreconditions,
                    parentNode: node,
                    weight: weight);
            }
        }

        return null;
    }
    /// <summary>
    /// Finds the current or next plan step run by this activity and returns its consumeTarget as
    /// the single target, or null if there is none.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep step = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            step = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep dayStep in AIAgent.CAPlan)
            {
                if (dayStep.activity == this)
                {
                    step = dayStep;
                    break;
                }
            }
        }

        if (step != null)
        {
            var consumeTarget = step.consumeTarget;
            // Guards against both a true null and a target whose Equals reports null, such as a
            // destroyed Unity object.
            if (consumeTarget != null && !consumeTarget.Equals(null))
            {
                var targets = new List<IAITargetable>();
                targets.Add((IAITargetable)consumeTarget);
                return targets;
            }
            else
            {
                return null;
            }
        }
        return null;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        // Resources move only after the full wait completes without interruption.
        float executionTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(executionTime);


        if (!executionInterrupted)
        {
            var missingResources = AIAgent.GetReservedResources();
            // The transaction result decides success.
            executedSuccessfuly = AIAgent.ProcessTransaction(missingResources);
        }
    }
    /// <summary>
    /// Always reserves the stage's access points while emptying.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // Cost is the agent's outstanding production, with an empty result turned into null.
        var cost = AIAgent.GetRemainingProduction();
        if (cost.Count == 0)
        {
            return null;
        }
        return cost;
    }
}

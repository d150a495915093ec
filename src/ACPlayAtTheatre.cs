/*
 * Lets an NPC perform on a stage during theatre hours. Planning offers an edge only between
 * theatreStartWalkHour and theatreEndHour, and only while some stage has fewer than five current
 * and planned reservers. Execution occupies the stage, waits for theatreStartHour and records the
 * performance with TheatreManager. It then runs until the end hour and restores the
 * self-expression and social needs, scaling the social part by the zone's recent visitors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;

public class ACPlayAtTheatre : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public ACPlayAtTheatre(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        // Weight 4 is passed into every edge this activity creates.
        AddStateEffect("NPC_playAtTheatre", true, true);
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return targetable is Structure s && s.GetStructureBehavior() is StructureBehavior.StageBehavior;
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        uint time = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        // Whole hours of the day are compared, and the end hour itself is excluded.
        if (time >= TheatreManager.instance.theatreData.theatreStartWalkHour && time < TheatreManager.instance.theatreData.theatreEndHour)
        {
            foreach (IAITargetable target in activityTargets)
            {
                // The cap is five combined current and planned reservers per stage; one stage
                // under the cap is enough for an edge.
                if (target.GetCurrentAndPlannedReservers().Count < 5)
                {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null);
                }
            }
        }
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> selecteds = new();
        foreach (IAITargetable target in activityTargets)
        {
            if (target.GetCurrentAndPlannedReservers().Count < 5)
            {
                selecteds.Add(target);
            }
        }
        if (selecteds.Count == 0)
        {
            return null;
        }
        return AIActivity.SortTargetsByDistance(selecteds, AIAgent.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure target = activityExecutionTarget as Structure;
        StructureBehavior.StageBehavior stage = target.GetStructureBehavior() as StructureBehavior.StageBehavior;
        // Go the theatre if not already
        if (AIAgent.occupiedTargetable != target)
        {
            // Planning only counted reservations, so the stage's own capacity is checked again on
            // arrival; a full stage fails the activity.
            if (!stage.IsRoomForMore())
            {
                executedSuccessfuly = false;
                yield break;
            }
            // Any other occupied targetable is released first, so the agent holds only this stage.
            if (AIAgent.occupiedTargetable != null)
            {
                AIAgent.LeaveTargetable();
            }

            AIAgent.OccupyTargetable(target);
        }

        // Wait until the theatre opens
        while (!executionInterrupted && WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) < TheatreManager.instance.theatreData.theatreStartHour)
        {
            yield return null;
        }

        if (executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // A non-positive targetTime means no duration is set for this run, so it becomes the
        // seconds left until theatreEndHour. For example, an end hour of 22 at 20:30 (73800 s)
        // gives 79200 - 73800 = 5400 s.
        if (targetTime <= 0)
        {
            uint time = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
            targetTime = TheatreManager.instance.theatreData.theatreEndHour * 60f * 60f - time;
        }

        ActiveNPC npcAct = (AIAgent.AIAgentType as ActiveNPC);

        Zone zone = (activityExecutionTarget as Structure).GetOwningZone();

        if (zone == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // The performance is recorded before the timed wait, so it counts even if the show is
        // interrupted later.
        TheatreManager.instance.MarkActorPerformedOnScene(npcAct.baseNPC, zone);


        yield return ExecuteForTime(targetTime, false);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;

            this.AIAgent.needs[Needs.AgentNeedName.SelfExpression].DecreaseNeed((this.AIAgent.needs[Needs.AgentNeedName.SelfExpression].GetNeedDefinition() as Needs.SelfExpressionNeedNPCDefinition).performActionRestore.percentage);

            // The zone is read again after the wait, and the social restore is skipped if the
            // stage no longer has one.
            zone = (activityExecutionTarget as Structure).GetOwningZone();
            if (zone != null)
            {
                // The social restore is scaled by min(1, recentVisitors / 10). Four recent
                // visitors give 40% of the configured percentage; ten or more give all of it.
                float restore = ((Needs.SocialNeedNPCDefinition)this.AIAgent.needs[Needs.AgentNeedName.Social].GetNeedDefinition()).socialNeedPlayingTheatreRestore.percentage *
                                        Mathf.Min(1f, TheatreManager.instance.GetRecentVisitors(zone) / 10f);
                this.AIAgent.needs[Needs.AgentNeedName.Social].DecreaseNeed(restore);
            }
        }

        // Resetting targetTime and the elapsed time makes the next run compute a fresh duration
        // until closing.
        targetTime = -1f;
        ResetTimePassed();
    }

    /// <summary>
    /// Stage access points are not reserved; the five-reserver cap and IsRoomForMore bound how many
    /// performers share a stage.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}

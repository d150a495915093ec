/*
 * Sends an NPC to watch the day's public executions. Planning picks a location around one of
 * today's displays near the best public stage. Execution faces the stage and waits until the
 * execution hour plus a random delay, then faces the nearest of today's displays. It stays until
 * no criminals remain for today and a random time has passed since the last execution event.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACAttendExecution : AIActivity
{
    public ACAttendExecution(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_attendExecution", value: true, isDecoy: true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC ownerNPC = (ActiveNPC)this.AIAgent.AIAgentType;
        bool isExecutionReprasentative = ownerNPC.IsDemesneExecutionReprasentative();
        bool isExecutionerNPC = ownerNPC.baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner;
        // Execution representatives and executioners never attend, and no one plans to attend when
        // no criminals remain to be executed today.
        if (isExecutionReprasentative || isExecutionerNPC || !CriminalityManager.instance.PossibleCriminalsLeftToBeExecutionTodayExist())
        {
            return null;
        }
        Structure displayForExecutionStage = CriminalityManager.instance.bestPublicStage;
        if (displayForExecutionStage == null)
        {
            return null;
        }

        List<Structure> nearbyDisplays = CriminalityManager.instance.GetAllowedNearbyDisplaysOfStagePos(displayForExecutionStage.GetPosInGrid());
        if (nearbyDisplays.Count == 0)
        {
            return null;
        }

        // Only as many displays as prisoners scheduled today are used, taken from the front of the
        // list and then shuffled. Example: 5 displays and 2 prisoners give the first 2 in random
        // order.
        List<Structure> todaysTargetDisplays = nearbyDisplays.GetRange(0, Mathf.Min(CriminalityManager.instance.todayScheduledPrisonersStartCount, nearbyDisplays.Count));
        Utils.RandomizeList(todaysTargetDisplays);

        foreach (Structure displayTarget in todaysTargetDisplays)
        {
            // The first display with a valid location around it supplies the edge's target.
            IAITargetable targetable = TargetableUtils.GetValidLocationTargetsAroundAreaExecution(displayTarget, this.AIAgent);
            if (targetable != null)
            {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, targetable, null);
            }
        }
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Reuses the target chosen at planning, from the current plan step if it belongs to this
        // activity, else from the first matching step in the plan.
        ActivityPlanStep finalStep = null;
        if (this.AIAgent.CAPlanStep.activity == this)
        {
            finalStep = this.AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep step in this.AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    finalStep = step;
                    break;
                }
            }
        }

        if (finalStep != null)
        {
            IAITargetable executionTarget = finalStep.executionTarget;
            // The Equals(null) test also rejects a target that reports itself equal to null.
            if (executionTarget != null && !executionTarget.Equals(null))
            {
                List<IAITargetable> activityTargets = new List<IAITargetable> { executionTarget };
                return activityTargets;
            }
        }
        return null;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;

        if (CriminalityManager.instance.bestPublicStage != null)
        {
            npc.RotateToPositionIdle(npc.GetPosInGrid(), CriminalityManager.instance.bestPublicStage.GetCollisionMask());
        }

        uint startHour = CriminalityManager.instance.nextExecutionHour;
        // Waits until the execution hour plus 0 to 29 minutes. Example: hour 14 with offset 12
        // waits until minute 852 of the day.
        int randomOffsetTurnMinutes = UnityEngine.Random.Range(0, 30);
        while (!executionInterrupted && WorldTime.GetMinutesOfDay(GameManager.instance.GetWorldTime()) < startHour * 60 + randomOffsetTurnMinutes)
        {
            yield return null;
        }

        if (CriminalityManager.instance.bestPublicStage != null)
        {
            List<Structure> nearbyDisplays = CriminalityManager.instance.GetAllowedNearbyDisplaysOfStagePos(CriminalityManager.instance.bestPublicStage.GetPosInGrid());
            List<IAITargetable> interestSortedTargets = SortTargetsByDistance(new List<IAITargetable>(nearbyDisplays.GetRange(0, Mathf.Min(CriminalityManager.instance.todayScheduledPrisonersStartCount, nearbyDisplays.Count))), AIAgent.GetPosInGrid());
            if (interestSortedTargets.Count > 0)
            {
                npc.RotateToPositionIdle(npc.GetPosInGrid(), (interestSortedTargets[0] as Structure).GetCollisionMask());
            }
        }

        Vector2Int minMaxExtraTime = CriminalityManager.instance.criminalityData.minMaxExtraLeaveTimeMinutes;
        // The leave delay is drawn in whole minutes with an exclusive upper bound, then converted
        // to seconds to compare with the time since the last execution event.
        int randomOffsetLeave = UnityEngine.Random.Range(minMaxExtraTime.x, minMaxExtraTime.y) * 60;

        // Stays while criminals remain for today, then until the delay has passed since the last
        // event.
        while (!executionInterrupted && (CriminalityManager.instance.PossibleCriminalsLeftToBeExecutionTodayExist() || CriminalityManager.instance.GetTimeSinceLastExecutionEventInSeconds(GameManager.instance.GetWorldTime()) < randomOffsetLeave))
        {
            yield return null;
        }

        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}

/*
 * Sends an NPC to stand guard at an execution display while executions remain for the day.
 * Planning skips executioners and picks the nearest display that has a criminal ready or one
 * executed today, provided no guard is current or planned there. Execution turns the guard to
 * match the structure's rotation and keeps it there, yielding each frame, until it is interrupted
 * or until no executions remain and a random extra time since the last execution event has passed.
 */
using System.Collections;
using System.Collections.Generic;

public class ACGuardExecution : AIActivity
{
    public ACGuardExecution(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_guardExecution", true, true);
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Only structures whose behaviour is an execution display are targets.
        return targetable is Structure structure && structure.GetStructureBehavior() is StructureBehavior.ExecutionDisplayBehavior;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Guarding);
    }

    /// <summary>
    /// True when any current or planned reserver of the post runs this activity, which keeps to one
    /// guard per post.
    /// </summary>
    private bool ExecutionPostHasGuardPlanned(IAITargetable target)
    {
        List<ReserverWithActivity> reserversWithAct = target.GetCurrentAndPlannedReserversWithActivity();

        foreach (ReserverWithActivity reserverWithAct in reserversWithAct)
        {
            if (reserverWithAct.activity is ACGuardExecution)
            {
                return true;
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (((ActiveNPC)AIAgent.AIAgentType).baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner)
        {
            return null;
        }

        if (!CriminalityManager.instance.PossibleCriminalsLeftToBeExecutionTodayExist())
        {
            return null;
        }

        // Checks the nearest display first; the first one that qualifies becomes the edge target.
        foreach (IAITargetable target in SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid()))
        {
            StructureBehavior.ExecutionDisplayBehavior displayBehavior = (target as Structure).GetStructureBehavior() as StructureBehavior.ExecutionDisplayBehavior;
            bool hasExecution = displayBehavior.HasCriminalReadyForExecution();
            if (hasExecution || displayBehavior.HasExecutedCriminalFromToday())
            {
                if (!ExecutionPostHasGuardPlanned(target))
                {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, target, null, null);
                }
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Uses the target fixed at planning.
        return GetValidTargetByPlannedTarget();
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        AIAgent.LeaveTargetable();

        int rot = ((Structure)activityExecutionTarget).GetRotation();
        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
        // Rotations other than 0, 90, 180 and 270 leave the facing unchanged.
        if (rot == 0)
        {
            activeNPC.SetFacingDirection(Utils.FacingDirection.R0_Down);
        } else if (rot == 90)
        {
            activeNPC.SetFacingDirection(Utils.FacingDirection.R90_Right);
        }
        else if (rot == 180)
        {
            activeNPC.SetFacingDirection(Utils.FacingDirection.R180_Up);
        }
        else if (rot == 270)
        {
            activeNPC.SetFacingDirection(Utils.FacingDirection.R270_Left);
        }

        UnityEngine.Vector2Int range = CriminalityManager.instance.criminalityData.minMaxExtraLeaveTimeMinutes;
        // Random.Range with ints excludes its maximum, so range.y itself is never drawn. The
        // minutes are converted to seconds for comparison with
        // GetTimeSinceLastExecutionEventInSeconds; for example, 15 minutes becomes 900 seconds.
        int randomOffsetLeave = UnityEngine.Random.Range(range.x, range.y);
        randomOffsetLeave *= 60;

        while (!executionInterrupted && (
            CriminalityManager.instance.PossibleCriminalsLeftToBeExecutionTodayExist() || // keep guarding until all executions of the same type for the day are completed
            (CriminalityManager.instance.GetTimeSinceLastExecutionEventInSeconds(GameManager.instance.GetWorldTime()) < randomOffsetLeave))) // keep guarding for a while after the last execution event
        {
            yield return null;
        }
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

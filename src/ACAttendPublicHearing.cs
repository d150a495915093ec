/*
 * Shared base for public hearing attendance: subclasses decide when to plan and which chairs to
 * target, and this class seats the NPC. Execution occupies a structure target and then loops until
 * the activity is interrupted, so attendance ends only through interruption.
 */
using System.Collections;
using System.Collections.Generic;

public abstract class ACAttendPublicHearing : AIActivity
{
    public ACAttendPublicHearing(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_attendPublicHearing", value: true, isDecoy: true);
        weight = 5;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.AttendPublicHearing);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        if (activityExecutionTarget is Structure)
        {
            this.AIAgent.OccupyTargetable(activityExecutionTarget, true);
        }
        while (!executionInterrupted)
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

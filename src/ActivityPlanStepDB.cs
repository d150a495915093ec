/*
 * Keeps activity plan steps in an ObjectDB, rebuilding each saved step through
 * AIManager.RestoreActivityPlanStep.
 */
using UnityEngine;

public class ActivityPlanStepDB : ObjectDB<ActivityPlanStep, ActivityPlanStepSaveData>
{
    protected override ActivityPlanStep RestoreObject(ActivityPlanStepSaveData saveData)
    {
        return AIManager.instance.RestoreActivityPlanStep(saveData);
    }
}

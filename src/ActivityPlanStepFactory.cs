/// <summary>
/// Builds ActivityPlanStep objects in two ways. CreateActivityPlanStep takes a fresh id from
/// AIManager's activityPlanStepDB and registers the step under it. RestoreActivityPlanStep fills an
/// empty step by advancing its LoadSaveData enumerator once and registers nothing.
/// </summary>
public class ActivityPlanStepFactory
{
    public ActivityPlanStepFactory()
    {
    }

    public ActivityPlanStep CreateActivityPlanStep(GOAPPlanner.GOAPEdge fromEdge, AIAgent aiAgent)
    {
        ActivityPlanStepDB activityPlanStepDB = AIManager.instance.activityPlanStepDB;
        int id = activityPlanStepDB.GetNewID();
        ActivityPlanStep activityPlanStep = new ActivityPlanStep(fromEdge, id, aiAgent);
        activityPlanStepDB.AddToDB(id, activityPlanStep);
        return activityPlanStep;
    }

    public ActivityPlanStep RestoreActivityPlanStep(ActivityPlanStepSaveData activityPlanStepSaveData)
    {
        ActivityPlanStep activityPlanStep = new ActivityPlanStep();
        activityPlanStep.LoadSaveData(activityPlanStepSaveData).MoveNext();
        return activityPlanStep;
    }
}

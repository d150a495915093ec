/// <summary>
/// Work-group goal whose produce goal state is wet paper, shown with the wet-paper icon. Its
/// work-group priority is the constant GSievePaperMash base value.
/// </summary>
public class GSievePaperMash : GWorkGroupGoal
{
    public GSievePaperMash(Zone zone, WorkGroupName workGroupPurpose) : base(zone, workGroupPurpose)
    {
        goalName = "GSievePaperMash";

        AddProduceGoalState(ResourceName.WetPaper);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.WetPaper);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GSievePaperMash"];
    }
}

/// <summary>
/// Work-group goal for loading the paper mill. Its priority is a resource-production score for
/// paper stacks, fed with the number of its executions currently in progress.
/// </summary>
public class GMashRags : GWorkGroupGoal
{
    /// <summary>
    /// BeginExecution raises this count and EndExecution lowers it, so each begin must be matched
    /// by an end or later priorities see a stale count.
    /// </summary>
    private int executionCounter = 0;

    public GMashRags(Zone zone, WorkGroupName workGroupPurpose) : base(zone, workGroupPurpose)
    {
        goalName = "GMashRags";

        AddGoalState($"NPC_Load{StructureName.PaperMill.ToString()}");
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.PaperMash);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {
        executionCounter++;
    }

    public override void EndExecution()
    {
        executionCounter--;
    }

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return CalculateResourceProductionPriority(ResourceName.PaperStack, AIGoalPriorities.basePriorities["GMashRags"],
            AIGoalPriorities.dynamicRanges["GMashRags"], executionCounter);
    }
}

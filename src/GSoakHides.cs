/// <summary>
/// Goal for loading the tanning pit. Its priority is a resource-production score for leather, fed
/// with the count of executions begun and not yet ended on this goal instance.
/// </summary>
public class GSoakHides : AIGoal
{
    /// <summary>
    /// Each BeginExecution must be followed by EndExecution, or this count stays raised and skews
    /// later priorities.
    /// </summary>
    private int executionCounter = 0;

    public GSoakHides(Zone zone) : base(zone, null)
    {
        goalName = "GSoakHides";

        AddGoalState("NPC_loadTanningPit");
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Leather);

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

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return CalculateResourceProductionPriority(ResourceName.Leather, AIGoalPriorities.basePriorities["GSoakHides"],
            AIGoalPriorities.dynamicRanges["GSoakHides"], executionCounter);
    }
}

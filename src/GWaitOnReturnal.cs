/// <summary>
/// Emergency-layer goal that makes an NPC wait at a spot while its assigned work group is returning
/// from a departure. It returns base priority in that case and -1 otherwise.
/// </summary>
public class GWaitOnReturnal : AIGoal
{
    public GWaitOnReturnal() : base(zone: null, activeOrganization: null)
    {
        goalName = "GWaitOnReturnal";
        AddGoalState("NPC_waitOnSpecificSpot", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if ((aiAgent.AIAgentType as ActiveNPC).GetAssignedWorkGroup().IsReturningFromDeparture())
        {
            return AIGoalPriorities.basePriorities[goalName];
        }
        return -1f;
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }
}

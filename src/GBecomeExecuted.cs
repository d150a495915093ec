/// <summary>
/// Emergency goal that gives an NPC base priority toward its own execution only on the day it is
/// scheduled; on any other day it returns -1.
/// </summary>
public class GBecomeExecuted : AIGoal
{
    public GBecomeExecuted() : base(null, null)
	{
		goalName = "GBecomeExecuted";
		AddGoalState("NPC_becomeExecuted");

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);

		this.priorityLayer = AIGoalPriorityLayer.Emergency;
    }

	//PRIORITY-------------------------------------------------

	public override float CalculatePriority(AIAgent aiAgent)
	{
        if (!(aiAgent.AIAgentType as ActiveNPC).IsScheduledForExecutionToday())
			return -1f;
		return AIGoalPriorities.basePriorities["GBecomeExecuted"];
	}
}

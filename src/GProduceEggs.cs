/// <summary>
/// Egg-collecting goal in the Standard layer targeting NPC_eggsCollected, with a constant priority
/// that ignores the agent.
/// </summary>
public class GProduceEggs : AIGoal
{
    public GProduceEggs(Zone zone) : base(zone, null)
    {
        goalName = "GProduceEggs";

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Egg);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddGoalState("NPC_eggsCollected");
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GProduceEggs"];       
    }
}

/// <summary>
/// Work-group variant of egg collecting with the same goal state. Its priority reuses the
/// GProduceEggs base entry, so tuning that key changes both goals.
/// </summary>
public class GProduceEggsWithWorkGroup : GWorkGroupGoal
{
    public GProduceEggsWithWorkGroup(Zone zone, WorkGroupName workGroupName) : base(zone, workGroupName)
    {
        goalName = "GProduceEggsWithWorkGroup";

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Egg);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddGoalState("NPC_eggsCollected");
    }

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GProduceEggs"];
    }

}

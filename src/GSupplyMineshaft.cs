/// <summary>
/// Zone-bound goal for supplying a mineshaft that always returns its fixed base priority, whatever
/// the agent evaluating it.
/// </summary>
public class GSupplyMineshaft : AIGoal
{
    public GSupplyMineshaft(Zone zone) : base(zone, null)
    {
        goalName = "GSupplyMineshaft";
        AddGoalState("NPC_supplyMineshaft", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Tool);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities[goalName];
    }
}

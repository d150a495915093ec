/*
 * Work-group goal for harvesting wild crops. It has its own goal state, NPC_harvestWildCrops, but
 * reuses the crop harvest goalName and priority key, and is shown with the Dandellion resource
 * icon.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHarvestWildCropsWithWorkGroup : GWorkGroupGoal
{
    /// <inheritdoc />
    public override AIGoalGroup GoalGroup => AIGoalGroup.FarmFieldWork;

    public GHarvestWildCropsWithWorkGroup(Zone zone, WorkGroupName order) : base(zone, order)
    {
        // The same goalName as the crop harvest goals, even though the goal state differs.
        goalName = "GHarvestCrops";
        AddGoalState("NPC_harvestWildCrops", true);
        priorityLayer = AIGoalPriorityLayer.Standard;

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Dandellion);
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }

    /// <inheritdoc />
    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GHarvestCrops"];
    }
}

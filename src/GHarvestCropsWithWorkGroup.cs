/*
 * Work-group version of crop harvesting. It has the same goalName, goal state and priority key as
 * GHarvestCrops, with a wheat icon and the work-group priority hook.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GHarvestCropsWithWorkGroup : GWorkGroupGoal
{
    /// <inheritdoc />
    public override AIGoalGroup GoalGroup => AIGoalGroup.FarmFieldWork;

    public GHarvestCropsWithWorkGroup(Zone zone, WorkGroupName order) : base(zone, order)
    {
        // The same goalName as GHarvestCrops, so the name alone does not tell the two classes
        // apart.
        goalName = "GHarvestCrops";
        AddGoalState("NPC_harvestCrops", true);
        priorityLayer = AIGoalPriorityLayer.Standard;

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Wheat);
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

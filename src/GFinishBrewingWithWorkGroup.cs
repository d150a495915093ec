/*
 * Work-group variant of finishing a brew. It builds the same per-resource goal state and icon as
 * GFinishBrewing and reads the same GFinishBrewing priority key.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFinishBrewingWithWorkGroup : GWorkGroupGoal
{
    public GFinishBrewingWithWorkGroup(Zone zone, ResourceName brewedResource, WorkGroupName order) : base(zone, order)
    {
        goalName = "GFinishBrewingWithWorkGroup";
        AddGoalState("NPC_finishBrewing" + brewedResource);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(brewedResource);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    protected override float CalculatePriorityByWorkGroup(AIAgent aiAgent)
    {
        // Shares the GFinishBrewing key rather than having its own entry.
        return AIGoalPriorities.basePriorities["GFinishBrewing"];
    }

    /// <inheritdoc />
    public override void BeginExecution()
    {
    }

    /// <inheritdoc />
    public override void EndExecution()
    {
    }
}

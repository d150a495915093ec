/*
 * A zone goal to finish brewing one resource. It is scored at a flat base priority that every
 * brewed resource shares.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFinishBrewing : AIGoal
{
    public GFinishBrewing(Zone zone, ResourceName brewedResource) : base(zone, null)
    {
        goalName = "GFinishBrewing";
        // Appends the resource name; for example, MeadBarrel gives NPC_finishBrewingMeadBarrel, so
        // each resource needs its own instance.
        AddGoalState("NPC_finishBrewing" + brewedResource);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(brewedResource);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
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

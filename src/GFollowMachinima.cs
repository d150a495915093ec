/*
 * An Emergency-layer goal to follow a machinima, always returned at its base priority and set up
 * with a null speech bubble icon.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GFollowMachinima : AIGoal
{
    public GFollowMachinima() : base(null, null)
    {
        goalName = "GFollowMachinima";

        AddGoalState("NPC_followMachinima", true);

        speechBubbleIcon = null;

        priorityLayer = AIGoalPriorityLayer.Emergency;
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
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // No condition is checked, so any agent that evaluates this goal gets the full base
        // priority.
        return AIGoalPriorities.basePriorities["GFollowMachinima"];
    }
}

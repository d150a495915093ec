/*
 * An Emergency goal to guard an execution, offered at its base priority whenever the criminality
 * manager says criminals should start being led to execution.
 */
#region

using UnityEngine.Scripting;

#endregion

[Preserve]
public class GGuardExecution : AIGoal
{
    public GGuardExecution() : base(null, null)
    {
        goalName = "GGuardExecution";
        AddGoalState("NPC_guardExecution");

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    /// <inheritdoc />
    public override float CalculatePriority(AIAgent aiAgent)
    {
        // The check is global and never reads the agent, so every agent that evaluates this goal
        // gets the same answer.
        if (!CriminalityManager.instance.ShouldStartLeashingCriminalsToExecution())
        {
            return -1;
        }

        return AIGoalPriorities.basePriorities["GGuardExecution"];
    }
}

/*
 * Defines an emergency-layer goal that holds an execution; it is active only while the criminality
 * manager says the move to the execution should start.
 */
using UnityEngine;

public class GPresentExecution : AIGoal
{
    public GPresentExecution() : base(null, null)
    {
        goalName = "GPresentExecution";
        AddGoalState("NPC_holdExecution", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        // Otherwise the goal returns -1.
        if (!CriminalityManager.instance.ShouldStartMovingToExecution())
        {
            return -1;
        }
        return AIGoalPriorities.basePriorities["GPresentExecution"];
    }
}

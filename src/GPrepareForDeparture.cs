/*
 * Defines an emergency-layer goal that makes an NPC wait on a specific spot. It is active only
 * while the NPC's assigned work group is preparing to leave.
 */
using UnityEngine;

public class GPrepareForDeparture : AIGoal
{
    public GPrepareForDeparture() : base(null, null)
    {
        goalName = "GPrepareForDeparture";
        AddGoalState("NPC_waitOnSpecificSpot", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;

        // The departure flag is read from the work group each time, so the goal drops to -1 as
        // soon as preparation ends.
        WorkGroup workGroup = activeNPC.GetAssignedWorkGroup();
        if (workGroup.IsPreparingForDeparture())
        {
            return AIGoalPriorities.basePriorities["GPrepareForDeparture"];
        }
        else
        {
            return -1;
        }
    }

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }
}

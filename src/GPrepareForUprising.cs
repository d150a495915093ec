/*
 * Defines an emergency-layer goal that gathers an NPC for an uprising. It requires both the
 * preparation window and the NPC's participation, in either defence or offence.
 */
using UnityEngine;

public class GPrepareForUprising : AIGoal
{
    public GPrepareForUprising() : base(null, null)
    {
        goalName = "GPrepareForUprising";
        AddGoalState("NPC_gatherForUprising", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;

        // Outside the preparation window, the goal returns -1 without checking participation.
        if (OppositionManager.instance.IsUprisingPrepareTime())
        {
            // Either side qualifies, so defenders and attackers rank this goal the same.
            if (OppositionManager.instance.ShouldParticipateInUprisingInDefence(activeNPC) || OppositionManager.instance.ShouldParticipateInUprisingInOffence(activeNPC))
            {
                return AIGoalPriorities.basePriorities["GPrepareForUprising"];
            }
            else
            {
                return -1;
            }
        }
        else
        {
            return -1;
        }	
    }	
}

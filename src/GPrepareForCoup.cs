/*
 * Defines an emergency-layer goal that gathers an NPC for a coup. It is active only when the
 * opposition manager says that NPC should prepare.
 */
using UnityEngine;

public class GPrepareForCoup : AIGoal
{
    public GPrepareForCoup() : base(null, null)
    {
        goalName = "GPrepareForCoup";
        AddGoalState("NPC_gatherForCoup", true, true);
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Sword);
        priorityLayer = AIGoalPriorityLayer.Emergency;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;

        // When the check passes, this uses the base priority stored under the uprising-preparation
        // key; otherwise it returns -1.
        if (OppositionManager.instance.ShouldPrepareForCoup(activeNPC))
        {
            return AIGoalPriorities.basePriorities["GPrepareForUprising"];
        }
        else
        {
            return -1;
        }
    }
}
